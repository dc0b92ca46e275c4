/*
 * A Pict of type TextBox whose children are the text boxes' TextBoxContent, kept as model objects
 * while the rest of the drawing stays as stored XML. On output it builds its own run with Style
 * and run provenance, clones the stored XML, and swaps each w:txbxContent in it for the serialized
 * child at the same position.
 */
using Lornetec.Docx.Schema.XNames;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// DrawingContent containing TextBoxContent.
    /// </summary>
    public class PictTextBoxContainer : Pict,
        IStyledRunContent,
        IRedlineHiddenAnnotation,
        IRunProvenance
    {
        /// <summary>
        /// All TextBoxContent contained in this DrawingContent.
        /// </summary>
        public IEnumerable<TextBoxContent> TextBoxContents => Elements().Cast<TextBoxContent>();
        
        public PictTextBoxContainer(
            IReadOnlyXElement drawingElement,
            IEnumerable<TextBoxContent> textBoxContents,
            Dictionary<string, ModelRelationship> relatedParts
        ) : base(drawingElement, PictType.TextBox, relatedParts)
        {
            // Every child must be TextBoxContent, since TextBoxContents casts all elements.
            Add(textBoxContents);
        }

        protected PictTextBoxContainer(PictTextBoxContainer other) : base(other)
        {
            Style = other.Style;
        }

        private PictTextBoxContainer(PictTextBoxContainer other, IReadOnlyXElement obj) : base(other, obj)
        {
        }

        protected override Pict WithObj(IReadOnlyXElement obj) => new PictTextBoxContainer(this, obj);

        /// <summary>
        /// Starts with no text boxes; ToXElement asserts one serialized child per w:txbxContent, so
        /// matching children must be added before output.
        /// </summary>
        public override DocxContentContainer CloneWithoutChildren() =>
            new PictTextBoxContainer(Obj, new TextBoxContent[0], RelatedParts) {RunIds = RunIds};

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var runProperties = new XElement(W.r);

            if (!Style.IsEmpty)
                runProperties.Add(Style.ToXElement());

            RunProvenance.Write(runProperties, RunIds);

            var xml = ToXElementCore(part);

            // Materialized before any ReplaceWith so the lazy Descendants query is not run over a
            // changing tree.
            var prevTxbxContents = xml.Descendants(W.txbxContent).ToList();
            var currTxbxContents =
                TextBoxContents.SelectMany(t => t.ToXElement(part)).ToList();

            Assert.That(prevTxbxContents.Count == currTxbxContents.Count,
                "prevTxbxContents.Count == currTxbxContents.Count");

            // Pairs by position in document order: with two text boxes, the first w:txbxContent
            // gets the first serialized element and the second gets the second.
            foreach (var (prevTxbxContent, currTxbxContent) in prevTxbxContents.Zip(currTxbxContents))
            {
                prevTxbxContent.ReplaceWith(currTxbxContent);
            }

            runProperties.Add(xml);

            yield return runProperties.Wrap(Revision);
        }

        public override DocxContent Clone() => new PictTextBoxContainer(this);
    }
}
