/*
 * Wraps a drawing's XML element together with its parsed text box contents and exposes them
 * through read-only interfaces. Serialization emits one run (w:r): run properties first when the
 * style is not empty, then the drawing XML in which each existing w:txbxContent element is
 * swapped, by position, for the current serialization of the matching text box content. The
 * private copy constructor backs both Clone and WithDrawing. The explicit interface members adapt
 * the mutable tree to read-only types using LINQ Cast, which throws on mismatch, or OfType, which
 * skips mismatches.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;
using JetBrains.Annotations;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Model.Content
{
    internal sealed class DrawingTextBoxContainerCore : 
        DrawingTextBoxContainer, 
        IReadOnlyTextBoxContainer,
        IReadOnlyRedlineHiddenAnnotation,
        IReadOnlyDrawing,
        IReadOnlyDocxContentContainer
    {
        /// <summary>
        /// Hands the drawing element, text box contents and relationship map to the base class
        /// unchanged.
        /// </summary>
        public DrawingTextBoxContainerCore([NotNull] IReadOnlyXElement drawingElement, [NotNull] [ItemNotNull] IEnumerable<TextBoxContent> textBoxContents, [NotNull] Dictionary<string, Packaging.ModelRelationship> relatedParts) : 
            base(drawingElement, textBoxContents, relatedParts)
        {
        }

        /// <summary>
        /// Copy constructor used by Clone and WithDrawing; what gets copied is decided by the base
        /// copy constructor.
        /// </summary>
        DrawingTextBoxContainerCore([NotNull] DrawingTextBoxContainerCore other) : 
            base(other)
        {
        }

        /// <summary>
        /// Produces a copy and assigns the new drawing element to that copy only, so the receiver
        /// keeps its current DrawingElement.
        /// </summary>
        protected override Drawing WithDrawing(IReadOnlyXElement newDrawing)
        {
            return new DrawingTextBoxContainerCore(this)
            {
                DrawingElement = newDrawing
            };
        }

        /// <summary>
        /// Cast runs lazily, so an item that does not implement IReadOnlyTextBoxContent throws
        /// InvalidCastException only when enumeration reaches it.
        /// </summary>
        public IEnumerable<IReadOnlyTextBoxContent> TextBoxContents => 
            base.TextBoxContents.Cast<IReadOnlyTextBoxContent>();

        public override DocxContent Clone() => 
            new DrawingTextBoxContainerCore(this);

        /// <summary>
        /// Keeps the drawing element and related parts but starts with an empty text box list.
        /// </summary>
        public override DocxContentContainer CloneWithoutChildren() => 
            new DrawingTextBoxContainerCore(DrawingElement, Enumerable.Empty<TextBoxContent>(), RelatedParts);

        public IReadOnlyDrawing AsReadOnly() => 
            this;

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            XElement runElement = new XElement(XNames.W.r);

            // Run properties are written only for a non-empty style, and they are added before the
            // drawing so they lead the run; null is passed as the part context.
            if (!Style.IsEmpty)
            {
                runElement.Add(Style.ToXElement(null));
            }

            // The w:txbxContent descendants of this freshly built element are the slots that the
            // loop below overwrites.
            XElement drawingElement = this.ToXElementCore(part);  

            // Get all the textbox content descendants
            var initialTxbxContents = drawingElement.Descendants(XNames.W.txbxContent).ToList();

            // store the new text box contents
            var currTxbxContents = this.TextBoxContents.SelectMany(t => t.ToXElement(part)).ToList();

            // The pairing is one-to-one across all text boxes: for example, a drawing holding 2
            // w:txbxContent elements needs the SelectMany above to produce exactly 2 elements in
            // total, even when one TextBoxContent yields several.
            Assert.That(initialTxbxContents.Count == currTxbxContents.Count, "prevTxbxContents.Count == currTxbxContents.Count");

            // replace each text box content in the drawing with its current content
            foreach (var (prevTxbxContent, currTxbxContent) in EnumerableExtensions.Zip(initialTxbxContents, currTxbxContents))
            {
                // The targets were collected into a list before the loop, so replacing nodes does
                // not disturb the traversal; the first text box in document order receives the
                // first produced element.
                prevTxbxContent.ReplaceWith(currTxbxContent);
            }

            runElement.Add(drawingElement);

            // Because this is an iterator, none of the work above runs until the caller enumerates
            // the result.
            yield return runElement.Wrap(Revision);
        }

        #region IReadOnlyDocxContentContainer
        /// <summary>
        /// A null Parent passes through the cast, but a parent that is not an
        /// IReadOnlyDocxContentContainer throws InvalidCastException.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// First throws InvalidOperationException when no child of type T exists.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
        #endregion
    }
}
