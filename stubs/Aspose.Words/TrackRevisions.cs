// Stand-in for Aspose.Words (package not served): revision tracking. Between StartTrackRevisions and
// StopTrackRevisions, text that DocumentBuilder writes is kept in a w:ins container and runs removed from
// the tree stay in place inside a w:del container, as Aspose records them.
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public partial class Document
    {
        private string? trackRevisionsAuthor;

        private DateTime trackRevisionsDate;

        private int nextRevisionId;

        /// <summary>Starts recording edits as revisions by <paramref name="author"/> at <paramref name="dateTime"/>.</summary>
        public void StartTrackRevisions(string author, DateTime dateTime)
        {
            this.trackRevisionsAuthor = author;
            this.trackRevisionsDate = dateTime;
            // Revision ids continue after the highest one the document already holds.
            this.nextRevisionId = this.GetChildNodes(NodeType.Any, true)
                .SelectMany(n => n.Wrappers)
                .Select(w => w.GetAttributes().FirstOrDefault(a => a.LocalName == "id").Value)
                .Select(v => int.TryParse(v, out int id) ? id : 0)
                .DefaultIfEmpty(0)
                .Max() + 1;
        }

        /// <summary>Stops recording edits as revisions; the revisions recorded so far stay.</summary>
        public void StopTrackRevisions()
        {
            this.trackRevisionsAuthor = null;
        }

        /// <summary>While tracking, puts a newly written node into an insertion revision.</summary>
        internal void TrackInsertion(Node node)
        {
            if (this.trackRevisionsAuthor == null)
            {
                return;
            }

            node.Wrappers.Add(new W.InsertedRun
            {
                Id = (this.nextRevisionId++).ToString(),
                Author = this.trackRevisionsAuthor,
                Date = this.trackRevisionsDate,
            });
        }

        /// <summary>
        /// While tracking, turns the removal of a run into a deletion revision and returns true; the run
        /// then stays in the tree. A run that is itself a tracked insertion is removed outright (false).
        /// </summary>
        internal bool TrackDeletion(Node node)
        {
            if (this.trackRevisionsAuthor == null || node is not Run run || node.Wrappers.Any(w => w is W.InsertedRun))
            {
                return false;
            }

            foreach (var text in run.Element.ChildElements.OfType<W.Text>().ToList())
            {
                text.InsertBeforeSelf(new W.DeletedText(text.Text) { Space = SpaceProcessingModeValues.Preserve });
                text.Remove();
            }

            node.Wrappers.Add(new W.DeletedRun
            {
                Id = (this.nextRevisionId++).ToString(),
                Author = this.trackRevisionsAuthor,
                Date = this.trackRevisionsDate,
            });
            return true;
        }
    }
}
