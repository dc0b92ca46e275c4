using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using RunProperties = Lornetec.Docx.Layout.Model.RunProperties;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The revision machinery the block/inline translators share: resolving a wrapper
/// into a <see cref="RevisionContext"/> (inheriting a non-revision parent's
/// attribution), the common marker, and the revision decoration applied to run
/// and field-start properties.
/// </summary>
internal static class RevisionDecorator
{
    /// <summary>
    /// Maps a tracked-revision RUN wrapper to its revision kind and tracking XML
    /// local name, or <see langword="null"/> for any other wrapper.
    /// </summary>
    internal static (RevisionKind Kind, string Name)? RevisionWrapperKind(RunTrackChangeType? wrapper) =>
        wrapper switch
        {
            InsertedRun => (RevisionKind.Insert, "ins"),
            MoveToRun => (RevisionKind.MoveTo, "moveTo"),
            DeletedRun => (RevisionKind.Delete, "del"),
            MoveFromRun => (RevisionKind.MoveFrom, "moveFrom"),
            _ => null,
        };

    /// <summary>
    /// The context entering a revision wrapper of <paramref name="kind"/> from
    /// <paramref name="outer"/>: its own author/date win, falling back to the
    /// enclosing revision and FINALLY no author and NO timestamp; the state flags
    /// and side flags accumulate through nesting, and the color follows the
    /// resulting kind.
    /// </summary>
    internal static RevisionContext EnterRevision(
        RevisionContext? outer, RevisionKind kind, string? author, DateTimeOffset? date)
    {
        // Flags only ever accumulate: a moveFrom nested in an insertion ends up Inserted, Deleted
        // and MovedFrom at once. The colour is a placeholder until Kind can be read from these
        // flags.
        var rev = new RevisionContext(
            Inserted: kind is RevisionKind.Insert or RevisionKind.MoveTo || (outer?.Inserted == true),
            Deleted: kind is RevisionKind.Delete or RevisionKind.MoveFrom || (outer?.Deleted == true),
            Author: author ?? outer?.Author,
            Date: date ?? outer?.Date,
            Color: ColorRgb.Black)
        {
            MovedFrom = kind == RevisionKind.MoveFrom || outer?.MovedFrom == true,
            MovedTo = kind == RevisionKind.MoveTo || outer?.MovedTo == true,
        };
        // Kind depends on the flags just set, so the colour can only be chosen afterwards. In the
        // example above Kind is MoveFrom, so the run is green rather than blue or red.
        rev = rev with { Color = RevisionColors.ForKind(rev.Kind) };
        return rev;
    }

    /// <summary>The consumer's marker (author/date/<see cref="RevisionKind"/> model) for the resolved revision.</summary>
    internal static RevisionMarker MarkerFor(RevisionContext rev) => new(
        rev.Inserted, rev.Deleted, rev.Author, rev.Date)
    {
        MovedFrom = rev.MovedFrom,
        MovedTo = rev.MovedTo,
    };

    /// <summary>
    /// The decoration for an affected run — MoveTo (a move's destination): double
    /// underline; insertion: single underline when the run itself carries none (an
    /// explicit underline wins); deletion, including a move source: strikethrough
    /// always (OR'd with the run's own). Any revision replaces the run's color,
    /// automatic or not, with the revision color.
    /// </summary>
    internal static RunProperties ApplyRevisionDecoration(RunProperties properties, RevisionContext rev)
    {
        var kind = rev.Kind;
        var affect = kind != RevisionKind.None;

        // Underline follows rev.Inserted, not Kind. A deleted run inside an insertion therefore
        // gets both the single underline and the strikethrough, while MovedTo with Deleted has
        // Kind Delete and no double underline.
        var decorated = properties with
        {
            Underline = kind == RevisionKind.MoveTo ? UnderlineStyle.Double :
                rev.Inserted && !properties.HasUnderline ? UnderlineStyle.Single :
                properties.Underline,
            Strikethrough = rev.Deleted || properties.Strikethrough,
            Color = affect ? rev.Color : properties.Color,
            AutomaticColor = !affect && properties.AutomaticColor,
        };
        return decorated;
    }

    /// <summary>
    /// Attribute one group's not yet attributed inlines (from <paramref name="start"/>):
    /// the revision decoration on text runs, field starts and note references, and
    /// the revision marker on every such inline.
    /// </summary>
    internal static void ApplyRevisionToUndecorated(
        List<Inline> inlines, int start, RevisionContext rev)
    {
        // One marker is built and shared by every inline this call stamps.
        var stamp = MarkerFor(rev);
        for (var i = start; i < inlines.Count; i++)
        {
            // An inline that already has a marker keeps both its marker and its decoration. This
            // keeps the first attribution applied to the group from being overwritten by a later,
            // enclosing one.
            if (inlines[i].Revision is not null)
            {
                continue;
            }

            // Only runs, field starts and note references carry properties to decorate. Every
            // other inline still receives the marker through the `with` below.
            inlines[i] = inlines[i] switch
            {
                TextRun t => t with { Properties = ApplyRevisionDecoration(t.Properties, rev) },
                FieldStartModel f => f with { Properties = ApplyRevisionDecoration(f.Properties, rev) },
                NoteReferenceModel n => n with { Properties = ApplyRevisionDecoration(n.Properties, rev) },
                var plain => plain,
            } with
            {
                Revision = stamp,
            };
        }
    }
}
