using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Xml;
using IReadOnlyBlockContent = Lornetec.Docx.Model.Content.IReadOnlyBlockContent;
using IReadOnlyDocxContent = Lornetec.Docx.Model.Content.IReadOnlyDocxContent;
using IReadOnlyUnhandledBlockContent = Lornetec.Docx.Model.Content.IReadOnlyUnhandledBlockContent;
using IReadOnlyDocxContentContainer = Lornetec.Docx.Model.Content.IReadOnlyDocxContentContainer;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyUnhandledBlockContent"/>
    internal class UnhandledBlockContentCore : UnhandledBlockContent, IReadOnlyUnhandledBlockContent
    {
        /// <summary>
        /// Constructor for using XML.
        /// </summary>
        /// <param name="xml">The XML representing an unhandled block of content.</param>
        public UnhandledBlockContentCore(IReadOnlyXElement xml) : base(xml) {}

        /// <summary>
        /// Cloning constructor.
        /// </summary>
        /// <param name="other">
        /// The unhandled block of content object which was published for read only viewing.
        /// </param>
        public UnhandledBlockContentCore(UnhandledBlockContent other) : base(other) {}
            
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;

        /// <summary>
        /// Cast is deferred and checks each item only as it is enumerated, so a following sibling
        /// that does not implement IReadOnlyDocxContent throws InvalidCastException partway through
        /// iteration rather than here.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Ancestors uses Cast, so an ancestor without the read-only interface throws when reached.
        /// Ancestors&lt;T&gt; uses OfType, which silently skips such ancestors.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// OfType filters rather than casts. An ancestor that matches no T is dropped, and an empty
        /// sequence is returned rather than an error.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
    }
}
