/*
 * Accepts or rejects a single revision group, located by id in an annotated document. It
 * dispatches on the group's element type to a specialised acceptor for list markers, run content,
 * paragraphs or tables. The internal overloads take the group container directly, so callers that
 * already hold a group skip the id lookup. An unknown id throws ArgumentException.
 */
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.AcceptReject
{
    internal class RevisionGroupAcceptor
    {
        private readonly RunContentAcceptor runContentAcceptor;
        private readonly ListMarkerAcceptor listMarkerAcceptor;
        private readonly ParagraphAcceptor paragraphAcceptor;
        private readonly TableAcceptor tableAcceptor;

        /// <summary>
        /// The run-content, list-marker and table acceptors share the one formatter, while the
        /// paragraph and table acceptors are given this instance.
        /// </summary>
        public RevisionGroupAcceptor(RedlineFormatter redlineFormatter)
        {
            runContentAcceptor = new RunContentAcceptor(redlineFormatter);
            listMarkerAcceptor = new ListMarkerAcceptor(redlineFormatter);
            paragraphAcceptor = new ParagraphAcceptor(this);
            tableAcceptor = new TableAcceptor(this, redlineFormatter);
        }

        public void AcceptRevision(HtmlDocument document, string revisionId)
        {
            var revisionGroup = FindRevisionGroupOrThrow(document, revisionId);
            AcceptRevision(revisionGroup);
        }

        internal void AcceptRevision(HtmlContainer revisionGroup)
        {
            // A container that matches none of the cases falls through with no change made.
            switch (revisionGroup)
            {
                // Case order matters here: this guarded case must come before the plain span case,
                // otherwise every span would match HtmlSpan first and list-marker groups would be
                // handled as ordinary run content.
                case HtmlSpan span when RevisionGroupAnnotator.IsListMarkerRevisionGroup(revisionGroup, out var listMarker):
                    listMarkerAcceptor.AcceptListMarkerRevision(revisionGroup, listMarker);
                    break;
                case HtmlSpan span1:
                    runContentAcceptor.AcceptRevision(span1);
                    break;
                case HtmlParagraph paragraph:
                    paragraphAcceptor.AcceptRevision(paragraph);
                    break;
                // Cells, rows and whole tables each go to their own TableAcceptor overload.
                case HtmlTableCell cell:
                    tableAcceptor.AcceptRevision(cell);
                    break;
                case HtmlTableRow row:
                    tableAcceptor.AcceptRevision(row);
                    break;
                case HtmlTable table:
                    tableAcceptor.AcceptRevision(table);
                    break;
            }
        }

        public void RejectRevision(HtmlDocument document, string revisionId)
        {
            var revisionGroup = FindRevisionGroupOrThrow(document, revisionId);
            RejectRevision(revisionGroup);
        }

        internal void RejectRevision(HtmlContainer revisionGroup)
        {
            // This switch mirrors the accept switch case for case, so a new group type needs to be
            // added to both.
            switch (revisionGroup)
            {
                case HtmlSpan span when RevisionGroupAnnotator.IsListMarkerRevisionGroup(revisionGroup, out var listMarker):
                    listMarkerAcceptor.RejectListMarkerRevision(revisionGroup, listMarker);
                    break;
                case HtmlSpan span1:
                    runContentAcceptor.RejectRevision(span1);
                    break;
                case HtmlParagraph paragraph:
                    paragraphAcceptor.RejectRevision(paragraph);
                    break;
                case HtmlTableCell cell:
                    tableAcceptor.RejectRevision(cell);
                    break;
                case HtmlTableRow row:
                    tableAcceptor.RejectRevision(row);
                    break;
                case HtmlTable table:
                    tableAcceptor.RejectRevision(table);
                    break;
            }
        }

        private static HtmlContainer FindRevisionGroupOrThrow(HtmlDocument document, string revisionId)
        {
            // Throws instead of returning null, so the public methods never pass a null group into
            // the switch.
            return RevisionGroupAnnotator.FindRevisionGroup(document, revisionId) ?? throw new ArgumentException("Cannot find id: " + revisionId);
        }
    }
}
