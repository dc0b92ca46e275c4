/*
 * Resolves a mark's image reference or object target, giving a reason through why.
 */
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Redaction;

internal interface IMarkTargets
{
    IReadOnlyList<ImageRef> Image(Mark mark, string imageRef, out string? why);
    ObjectRedaction Object(Mark mark, MarkObject target, out string? why);
}
