namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using Lornetec.Docx.Model.Extensions;
    using Lornetec.Docx.Model.Ids;
    using Lornetec.Docx.Model.Packaging;
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Xml;
    using JetBrains.Annotations;

    /// <summary>
    /// Anchors a footnote to a location in the main document story and specifies which footnote the reference refers to.
    /// </summary>
    /// <seealso cref="StyledDocxRunContent{T}" />
    public class FootnoteReference : StyledDocxRunContent<FootnoteReference>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FootnoteReference" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="mark">The mark.</param>
        public FootnoteReference(FootnoteId id, string mark)
        {
            // A null mark means Word numbers the reference automatically; any other value,
            // including an empty string, is written as custom mark text.
            this.Id = id;
            this.Mark = mark;
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        /// <param name="other">The instance to copy properties from.</param>
        public FootnoteReference(FootnoteReference other)
            : base(other)
        {
            // The copy takes Id and Mark; the base constructor copies the style and the revision.
            this.Id = other.Id;
            this.Mark = other.Mark;
        }

        /// <summary>
        /// Gets the identifier of the footnote the reference refers to.
        /// </summary>
        /// <value>The identifier.</value>
        public FootnoteId Id { get; }

        /// <summary>
        /// Gets the text used to display the reference in the document, the mark.
        /// </summary>
        /// <value>The mark.</value>
        [CanBeNull]
        public string Mark { get; }

        /// <summary>
        /// Returns a clone of this <see cref="T:Lornetec.Docx.Model.DocxContent" />.
        /// </summary>
        /// <returns>
        /// A clone of this instance.
        /// </returns>
        public override DocxContent Clone() => new FootnoteReference(this);

        /// <summary>
        /// Returns a serializable version of this instance as an <c>OPCPart</c>.
        /// </summary>
        /// <param name="part">The part context that is used to set rIds appropiately</param>
        /// <returns>
        /// A <see cref="OpcPart" /> equivalent of this <see cref="T:Lornetec.Docx.Model.DocxContent" />.
        /// </returns>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var element = this.GetStyledRun();
            var footnoteRef = new XElement(XNames.W.footnoteReference, new XAttribute(XNames.W.id, this.Id));
            element.Add(footnoteRef);
            // customMarkFollows is set only when text follows, telling the reader that the next
            // text in the run is the mark and not an automatic number.
            if (this.Mark != null)
            {
                // Inside a tracked deletion the text has to be delText and not t, or the mark
                // would show as live text inside a deletion.
                var textNodeName = this.Revision is Revision.Delete ? XNames.W.delText : XNames.W.t;
                footnoteRef.SetAttributeValue(XNames.W.customMarkFollows, "true");
                element.Add(new XElement(textNodeName, this.Mark));
            }

            // Wrap adds the revision around the whole run, reference and mark together.
            yield return element.Wrap(this.Revision);
        }
    }
}
