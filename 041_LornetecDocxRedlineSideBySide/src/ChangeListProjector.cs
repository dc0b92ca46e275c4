/*
 * Builds a side-by-side change list from a redline comparison. Each redline token is measured once
 * per side into the original and modified token lists. Each operation is re-keyed with o:/m:
 * prefixed ids and given per-side marks where a side has no measured regions. Moves are carried
 * over through TokenMeasure.Move, and comments are deep-copied with prefixed ids. One TokenMeasure
 * instance serves every step, and the finished data feeds ScrollMapBuilder.
 */
using Ideal = Lornetec.ComparisonData.Converters.Ideal;
using System.Text.Json.Nodes;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.Docx.ChangeList.Json;
using Lornetec.PDF.Compare.ScrollAlignment;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Projects the redline's change list onto the two pages.
/// <para>
/// The redline's ids identify the redline document, so they are namespaced
/// <c>o:</c> / <c>m:</c> for the two sides; moves are verbatim, and a comment entry is
/// copied with its replies' token ids keyed to both sides.
/// </para>
/// </summary>
internal static class ChangeListProjector
{
    public static SideBySideChangeList Build(
        RedlineSideBySideProjection result,
        SideGeometry left,
        SideGeometry right,
        Ideal.ComparisonData redline,
        IReadOnlyDictionary<string, IReadOnlyList<Docx.ChangeList.Provenance.TokenSource>> provenance)
    {
        // The measure also receives the redline's inline move details; every later token, region
        // and mark lookup goes through this instance.
        var measure = new TokenMeasure(result, left, right, provenance, redline.MoveOperationDetails.Inline);

        var sides = new Ideal.ComparisonData();

        foreach (var token in redline.DocumentTokens.Inline)
        {
            sides.DocumentTokens.Original.Add(measure.Measure(token, Side.Left));
            sides.DocumentTokens.Modified.Add(measure.Measure(token, Side.Right));
        }

        foreach (var operation in redline.ComparisonOperations.Inline)
        {
            // Match and modification key both sides by the modified id; for example, Original "5"
            // and Modified "9" yield o:9 and m:9. Other kinds keep each side's own id.
            var (original, modified) = operation.Kind switch
            {
                "match" or "modification" => (operation.TokenId?.Modified, operation.TokenId?.Modified),
                _ => (operation.TokenId?.Original, operation.TokenId?.Modified),
            };

            sides.ComparisonOperations.SideBySide.Add(new ComparisonOperation
            {
                Id = operation.Id,
                ContentKey = operation.ContentKey,
                Kind = operation.Kind,
                MoveId = operation.MoveId,
                Part = operation.Part,
                Label = operation.Label,
                TokenId = operation.TokenId is null
                    ? null
                    : new OperationTokenId { Original = ViewId(original, Side.Left), Modified = ViewId(modified, Side.Right) },
                Marks = operation.TokenId is null
                    ? operation.Marks
                    : new OperationMarks
                    {
                        Original = HasRegions(original, Side.Left)
                            ? null
                            : MarkAt(original ?? modified, Side.Left),
                        Modified = HasRegions(modified, Side.Right)
                            ? null
                            : MarkAt(modified ?? original, Side.Right),
                    },
            });
        }

        foreach (var move in redline.MoveOperationDetails.Inline)
        {
            sides.MoveOperationDetails.SideBySide.Add(TokenMeasure.Move(move));
        }

        foreach (var item in redline.CommentDetails.Inline)
        {
            // The JSON round trip means the id rewriting below changes only the copy, never the
            // redline's entry.
            var comment = Copy(item);
            // The comment's own id is prefixed for the modified side only, while replies are keyed
            // to both sides.
            comment.TokenId = ViewId(comment.TokenId, Side.Right);

            foreach (var reply in comment.SubOperations.Where(x => x.TokenId is not null))
            {
                reply.TokenId = new OperationTokenId
                {
                    Original = ViewId(reply.TokenId!.Original, Side.Left),
                    Modified = ViewId(reply.TokenId.Modified, Side.Right),
                };
            }

            sides.CommentDetails.SideBySide.Add(comment);
        }

        // The scroll map is built from the projected data, so it sees the prefixed ids.
        return new SideBySideChangeList(sides, ScrollMapBuilder.Build(result, left, right, sides));

        // A null id counts as having no regions, so that side falls through to MarkAt.
        bool HasRegions(string? tokenId, Side side) => tokenId is not null && measure.Regions(tokenId, side).Count > 0;

        List<Mark>? MarkAt(string? tokenId, Side side) => tokenId is null ? null : measure.Mark(tokenId, side);
    }

    /// <summary>
    /// For example, "12" on the left becomes "o:12"; null stays null.
    /// </summary>
    internal static string? ViewId(string? tokenId, Side side) => tokenId is null ? null : (side == Side.Left ? "o:" : "m:") + tokenId;

    internal static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value))!;
}
