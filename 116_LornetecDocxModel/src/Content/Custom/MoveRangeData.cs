/*
 * Immutable record pairing a name with a MoveRangeId, compared by value.
 */
using Lornetec.Docx.Model.Ids;

namespace Lornetec.Docx.Model.Content.Custom
{
    public record MoveRangeData(
        string Name,
        MoveRangeId Id
    );
}
