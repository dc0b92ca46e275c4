/*
 * Counts the revisions in a redline HTML string. It parses the string with accept/reject options,
 * restores change types through the given formatter, and annotates revision groups. It then
 * reports the total number of groups, along with how many contain a deletion and how many contain
 * an insertion.
 */
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Processing;

namespace Lornetec.Html.Compare.AcceptReject;

internal static class RevisionChangeCounter
{
    public static HtmlChangeCounts Count(string redline, RedlineFormatter redlineFormatter)
    {
        var redlineProcessor = new DocumentProcessor(ProcessingOptions.AcceptRejectOptions);
        var redlineDocument = redlineProcessor.ParseAndPreprocess(redline);

        redlineFormatter.RestoreChangeTypes(redlineDocument);

        var revisionGroupAnnotator = new RevisionGroupAnnotator(redlineFormatter);
        revisionGroupAnnotator.AnnotateRevisionGroups(redlineDocument);
        var revisionGroups = RevisionGroupAnnotator.FindChildRevisionGroups(redlineDocument);

        // A group holding both a deletion and an insertion counts toward both figures, so those
        // two can add up to more than the total.
        return new HtmlChangeCounts(revisionGroups.Count, revisionGroups.Count(group => HasChangeType(group, ChangeType.Deletion)), revisionGroups.Count(group => HasChangeType(group, ChangeType.Insertion)));
    }

    private static bool HasChangeType(HtmlContainer group, ChangeType changeType)
    {
        // The group itself is checked first, then every revisable element nested anywhere inside
        // it.
        return (group is IRevisable revisable && revisable.ChangeType == changeType) ||
               group.Descendants<IRevisable>().Any(child => child.ChangeType == changeType);
    }
}
