/*
 * Settles a paragraph's tracked change. A paragraph whose change is being undone (deleted on
 * accept, inserted on reject) is removed outright. Any other paragraph has its change type and
 * annotation cleared, and each child revision group is then sent back to the shared
 * RevisionGroupAcceptor.
 */
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.AcceptReject
{
    internal class ParagraphAcceptor
    {
        private readonly RevisionGroupAcceptor _acceptor;

        public ParagraphAcceptor(RevisionGroupAcceptor acceptor)
        {
            _acceptor = acceptor;
        }

        public void AcceptRevision(HtmlParagraph paragraph)
        {
            if (paragraph.ChangeType == ChangeType.Deleted)
            {
                // Removal takes the children with it, so the early return skips walking them.
                paragraph.Remove();
                return;
            }

            paragraph.SetChangeType(ChangeType.None);
            
            RevisionGroupAnnotator.RemoveAnnotation(paragraph);
            
            // Both paths hand child groups to the group acceptor, so the two classes recurse
            // through nested revisions.
            RevisionGroupAnnotator.FindChildRevisionGroups(paragraph)
                .ForEach(_acceptor.AcceptRevision);
        }

        public void RejectRevision(HtmlParagraph paragraph)
        {
            if (paragraph.ChangeType == ChangeType.Inserted)
            {
                paragraph.Remove();
                return;
            }

            paragraph.SetChangeType(ChangeType.None);

            RevisionGroupAnnotator.RemoveAnnotation(paragraph);
            
            RevisionGroupAnnotator.FindChildRevisionGroups(paragraph)
                .ForEach(_acceptor.RejectRevision);
        }
    }
}
