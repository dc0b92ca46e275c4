using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Xml;
using IReadOnlyParagraphContent = Lornetec.Docx.Model.Content.IReadOnlyParagraphContent;
using IReadOnlyDocxContent = Lornetec.Docx.Model.Content.IReadOnlyDocxContent;
using IReadOnlyUnhandledParagraphContent = Lornetec.Docx.Model.Content.IReadOnlyUnhandledParagraphContent;
using IReadOnlyDocxContentContainer = Lornetec.Docx.Model.Content.IReadOnlyDocxContentContainer;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyUnhandledParagraphContent"/>
    internal class UnhandledParagraphContentCore : UnhandledParagraphContent, IReadOnlyUnhandledParagraphContent
    {
        /// <summary>
        /// Constructor for using XML.
        /// </summary>
        /// <param name="xml">The XML representing an unhandled element of paragraph content.</param>
        public UnhandledParagraphContentCore(IReadOnlyXElement xml) : base(xml) {}

        /// <summary>
        /// Cloning constructor.
        /// </summary>
        /// <param name="other">
        /// The unhandled paragraph content object published for read only viewing.
        /// </param>
        public UnhandledParagraphContentCore(UnhandledParagraphContent other) : base(other) {}

        /// <summary>
        /// Explicit implementation keeps the read-only Parent separate from the inherited mutable
        /// one. Callers holding only the interface see the container through its read-only type.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;

        /// <summary>
        /// Deferred Cast means siblings are read when enumerated, not when called. Any sibling
        /// lacking IReadOnlyDocxContent throws InvalidCastException during iteration.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Cast throws on the first ancestor without the read-only interface. Ancestors&lt;T&gt;
        /// below filters with OfType instead, so it tolerates such ancestors.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
    }
}
