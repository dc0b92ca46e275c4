/*
 * Models a text-box drawing as run content whose children are the text boxes' contents. It
 * serializes as a w:r run holding optional run properties, run provenance data and the drawing
 * XML. Each w:txbxContent already in that drawing XML is swapped for the current serialized text
 * box content. Copies made by Clone, WithDrawing and CloneWithoutChildren go through the
 * constructors, so the drawing element, related parts and run ids carry over.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Styles;
    using Styles.PropertyContainers;
    using Packaging;
    using Schema;
    using Xml;
    using Extensions;
    using Lornetec.Docx.Model.Content.Custom;
    using Utilities.NetStandard.Diagnostics;

    public class DrawingTextBoxContainer : Drawing, IStyledRunContent
    {
        /// <summary>
        /// Assumes every child is a TextBoxContent; a child of another type makes the cast throw
        /// when the sequence is enumerated.
        /// </summary>
        public IEnumerable<TextBoxContent> TextBoxContents => this.Elements().Cast<TextBoxContent>();

        public DrawingTextBoxContainer(
            IReadOnlyXElement drawingElement,
            IEnumerable<TextBoxContent> textBoxContents,
            Dictionary<string, Packaging.ModelRelationship> relatedParts)
            : base(drawingElement, DrawingType.TextBox, relatedParts)
        {
            // Starts with an empty style, so Style is never null and ToXElement can test IsEmpty
            // directly.
            this.Style = new Style<RunProperties> { Properties = RunProperties.Empty };

            this.Add(textBoxContents);
        }

        protected DrawingTextBoxContainer(DrawingTextBoxContainer other)
            : base(other)
        {
            this.Style = new Style<RunProperties> { Properties = RunProperties.Empty };
            this.Add(other.TextBoxContents);
            // Replaces the placeholder style set above with the source's style, so the copy ends
            // with the same style, hidden-redline flag and run ids.
            this.Style = other.Style;
            this.RedlineHidden = other.RedlineHidden;
            this.RunIds = other.RunIds;
        }

        public Style<RunProperties> Style { get; set; }

        public IStyledRunContent SetStyle(Style<RunProperties> style)
        {
            // A null argument becomes an empty style, keeping Style non-null; returning this
            // allows chained calls.
            this.Style = style ?? new Style<RunProperties> { Properties = RunProperties.Empty };
            return this;
        }

        public bool RedlineHidden { get; set; }

        public IReadOnlyList<string> RunIds { get; set; } = [];

        protected override Drawing WithDrawing(IReadOnlyXElement newDrawing)
        {
            // The copy constructor brings the children across; only the drawing XML changes.
            return new DrawingTextBoxContainer(this) { DrawingElement = newDrawing };
        }

        public override DocxContent Clone() => new DrawingTextBoxContainer(this);

        public override DocxContentContainer CloneWithoutChildren()
        {
            // Keeps the drawing XML, related parts and run ids, but the style starts empty and
            // RedlineHidden is false.
            return new DrawingTextBoxContainer(this.DrawingElement, Enumerable.Empty<TextBoxContent>(), this.RelatedParts) { RunIds = this.RunIds };
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var styledWrapper = new XElement(XNames.W.r);
            if (!this.Style.IsEmpty)
            {
                styledWrapper.Add(this.Style.ToXElement());
            }

            // Run provenance is written into the wrapper before the drawing is added.
            RunProvenance.Write(styledWrapper, this.RunIds);

            var outerContainer = this.ToXElementCore(part);

            var prevTxbxContents = outerContainer.Descendants(XNames.W.txbxContent).ToList();
            // SelectMany flattens the output, so the count is of serialized elements, not of
            // TextBoxContent children.
            var currTxbxContents = this.TextBoxContents
                .SelectMany(t => t.ToXElement(part)).ToList();
            Assert.That(prevTxbxContents.Count == currTxbxContents.Count, "prevTxbxContents.Count == currTxbxContents.Count");

            // Pairs by position: with two w:txbxContent descendants and two serialized elements,
            // the first replaces the first and the second replaces the second.
            foreach (var (prev, curr) in prevTxbxContents.Zip(currTxbxContents))
            {
                prev.ReplaceWith(curr);
            }

            styledWrapper.Add(outerContainer);

            yield return styledWrapper.Wrap(this.Revision);
        }
    }
}
