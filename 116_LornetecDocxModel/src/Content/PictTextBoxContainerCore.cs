/*
 * Read-only variant of the pict-based text box container, exposing its text box contents and child
 * tree through the read-only interfaces. The public constructor hands the pict element, the
 * contents and the related parts map to the base class. Clone goes through a private copy
 * constructor, so the copy is again this sealed type.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal sealed class PictTextBoxContainerCore : PictTextBoxContainer,
                                                     IReadOnlyTextBoxContainer,
                                                     IReadOnlyRedlineHiddenAnnotation,
                                                     IReadOnlyDocxContentContainer
    {
        #region Public constructors

        public PictTextBoxContainerCore(
            IReadOnlyXElement pictElement,
            IEnumerable<TextBoxContent> textBoxContents,
            Dictionary<string, Packaging.ModelRelationship> relatedParts)
            : base(pictElement, textBoxContents, relatedParts)
        {
        }

        #endregion

        #region Private constructors

        /// <summary>
        /// Style is assigned from other after the base copy constructor has run, so the clone ends
        /// up with the same Style as the source.
        /// </summary>
        private PictTextBoxContainerCore(PictTextBoxContainerCore other) : base(other)
        {
            Style = other.Style;
        }

        #endregion

        #region IReadOnlyTextBoxContainer Public properties

        /// <summary>
        /// Hides the base property. The sequence is cast lazily, so an item that does not implement
        /// IReadOnlyTextBoxContent throws InvalidCastException only when enumeration reaches it.
        /// </summary>
        public new IEnumerable<IReadOnlyTextBoxContent> TextBoxContents => base.TextBoxContents.Cast<IReadOnlyTextBoxContent>();

        #endregion

        #region Public methods

        public override DocxContent Clone() => new PictTextBoxContainerCore(this);

        #endregion

        #region IReadOnlyDocxContent Public implementation

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        #endregion

        #region IReadOnlyDocxContentContainer Public implementation

        /// <summary>
        /// Returns the first child of type T and throws InvalidOperationException if there is none.
        /// Elements&lt;T&gt;() gives an empty sequence in that case instead.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();

        #endregion
    }
}
