using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;
using IReadOnlyWObject = Lornetec.Docx.Model.Content.IReadOnlyWObject;
using IReadOnlyRedlineHiddenAnnotation =
    Lornetec.Docx.Model.Content.Custom.IReadOnlyRedlineHiddenAnnotation;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyWObject"/>
    internal class WObjectCore : WObject, IReadOnlyWObject, IReadOnlyRedlineHiddenAnnotation
    {
        /// <summary>
        /// Constructor for using XML.
        /// </summary>
        /// <param name="obj">The XML representing a w:object element.</param>
        /// <param name="type">The type of embedded object.</param>
        /// <param name="relatedParts">
        /// The read only OpenXml parts related to the document this object is derived from.
        /// </param>
        public WObjectCore(IReadOnlyXElement obj, WObjectType type,
            Dictionary<string, Packaging.ModelRelationship> relatedParts) : base(obj, type, relatedParts) {}

        /// <summary>
        /// Cloning constructor.
        /// </summary>
        /// <param name="other">The w:object object published for read only viewing.</param>
        public WObjectCore(WObject other) : base(other) {}

        /// <summary>
        /// Explicit implementation hides the mutable Parent behind the read-only container
        /// interface for callers using IReadOnlyWObject.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;

        /// <summary>
        /// Deferred Cast means every following sibling must implement IReadOnlyDocxContent.
        /// Otherwise enumeration fails with InvalidCastException at that sibling.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Unlike Ancestors(), this filters with OfType. Non-matching ancestors are skipped and an
        /// empty result is possible.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
    }
}
