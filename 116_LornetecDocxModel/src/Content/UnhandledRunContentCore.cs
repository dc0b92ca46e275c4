using Lornetec.Xml;
using IReadOnlyUnhandledRunContent = Lornetec.Docx.Model.Content.IReadOnlyUnhandledRunContent;
using IReadOnlyDocxContentContainer = Lornetec.Docx.Model.Content.IReadOnlyDocxContentContainer;
using IReadOnlyDocxContent = Lornetec.Docx.Model.Content.IReadOnlyDocxContent;
using System.Collections.Generic;
using System.Linq;
using IReadOnlyRedlineHiddenAnnotation =
    Lornetec.Docx.Model.Content.Custom.IReadOnlyRedlineHiddenAnnotation;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyUnhandledRunContent"/>
    internal class UnhandledRunContentCore : UnhandledRunContent, IReadOnlyUnhandledRunContent,
        IReadOnlyRedlineHiddenAnnotation
    {
        /// <summary>
        /// Constructor for using XML.
        /// </summary>
        /// <param name="xml">The XML representing an unhandled element of run content.</param>
        public UnhandledRunContentCore(IReadOnlyXElement xml) : base(xml) {}

        /// <summary>
        /// Cloning constructor.
        /// </summary>
        /// <param name="other">
        /// The unhandled run content object published for read only viewing.
        /// </param>
        public UnhandledRunContentCore(UnhandledRunContent other) : base(other) {}

        /// <summary>
        /// Only the explicit interface member is exposed to read-only callers. The inherited Parent
        /// remains reachable through the concrete type inside this assembly.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;

        /// <summary>
        /// Cast is lazy. A following sibling that is not IReadOnlyDocxContent throws
        /// InvalidCastException only when iteration reaches it.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// OfType never throws on mismatched ancestors. It yields only those assignable to T,
        /// possibly none.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
    }
}
