/*
 * Represents the run that points at an endnote. It adds a w:endnoteReference element carrying the
 * endnote's id to the styled run supplied by the base class. Any revision markup wraps the whole
 * run.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using Extensions;
    using Packaging;
    using Schema;
    using Xml;
    using Ids;

    public class EndnoteReference : StyledDocxRunContent<EndnoteReference>
    {
        private readonly EndnoteId id;

        public EndnoteId Id => this.id;

        public EndnoteReference(EndnoteId id)
        {
            this.id = id;
        }

        public EndnoteReference(EndnoteReference other)
            : base(other)
        {
            this.id = other.Id;
        }

        public override DocxContent Clone() => new EndnoteReference(this);

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var styledRun = this.GetStyledRun();
            
            // The reference element is appended after whatever the base styled run already
            // contains.
            styledRun.Add(
                new XElement(XNames.W.endnoteReference, new XAttribute(XNames.W.id, this.Id)));

            yield return styledRun.Wrap(this.Revision);
        }
    }
}
