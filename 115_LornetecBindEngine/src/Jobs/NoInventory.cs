using System.Collections.Generic;

using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>Answers every mark with the same categorical outcome: nothing to redact, plus the stipulated reason.</summary>
internal sealed class NoInventory(string reason) : IMarkTargets
{
    /// <summary>
    /// Every mark gets an empty image list and no object redaction, and the why is always the
    /// constructor's reason.
    /// </summary>
    public IReadOnlyList<ImageRef> Image(Mark mark, string imageRef, out string why)
    {
        why = reason;
        return [];
    }

    public ObjectRedaction? Object(Mark mark, MarkObject target, out string why)
    {
        why = reason;
        return null;
    }
}
