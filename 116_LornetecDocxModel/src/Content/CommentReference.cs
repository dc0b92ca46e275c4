/*
 * Places a comment's reference mark in the text as run content. When serialized, it takes the run
 * built by the styled base class, appends a w:commentReference element carrying the comment id,
 * and wraps the result according to the current revision.
 */
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content
{
    public class CommentReference : StyledDocxRunContent<CommentReference>
    {
        private readonly CommentId _id;

        public CommentId Id => _id;
        public CommentReference(CommentId id)
        {
            _id = id;
        }

        /// <summary>
        /// Lets the base copy the styling and revision state first, then copies the id.
        /// </summary>
        public CommentReference(CommentReference other) : base(other)
        {
            _id = other.Id;
        }

        public override DocxContent Clone()
        {
            return new CommentReference(this);
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext? part)
        {
            // The reference element is appended after anything GetStyledRun already put in the
            // run, and Wrap runs last so the revision markup encloses the whole run.
            var run = GetStyledRun();
            run.Add(new XElement(
                    XNames.W.commentReference,
                    new XAttribute(XNames.W.id, Id)));

            yield return run.Wrap(Revision);
        }
    }
}
