/*
 * Builds the endnotes collection from a sequence of endnotes plus namespace declarations and
 * exposes it read-only. The base class receives only the declarations; the endnotes are added
 * after the base constructor has finished, through the inherited Add. The explicit interface
 * members map the namespace declarations, the content and tree navigation onto read-only types,
 * using Cast (which throws on mismatch) or OfType (which filters).
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Ids;
using Lornetec.Xml;
using Lornetec.Docx.Model.Notes;
using JetBrains.Annotations;

namespace Lornetec.Docx.Model.Content
{
    internal class EndnotesCore : Endnotes, IReadOnlyEndnotes
    {
        /// <summary>
        /// Only the declarations go to the base constructor; the content is attached in the body.
        /// </summary>
        public EndnotesCore(IEnumerable<Endnote> content, NamespaceDeclarations declarations)
            : base(declarations)
        {
            // Each endnote is added through Add after construction, so Add's rules apply to every
            // endnote the caller passes.
            Add(content);
        }

        /// <summary>
        /// Returns the same declarations object typed as its read-only interface.
        /// </summary>
        IReadOnlyNamespaceDeclarations IReadOnlyEndnotes.NamespaceDeclarations => NamespaceDeclarations;

        /// <summary>
        /// Every item in Content must implement IReadOnlyEndnote; if one does not, the lazy Cast
        /// throws when enumeration reaches it.
        /// </summary>
        IEnumerable<IReadOnlyEndnote> IReadOnlyEndnotes.Content => Content.Cast<IReadOnlyEndnote>();

        #region IReadOnlyDocxContentContainer
        /// <summary>
        /// The parent is marked as possibly null, and a null value passes through the cast without
        /// throwing.
        /// </summary>
        [CanBeNull]
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// Uses First, so calling this with a type that has no matching child throws
        /// InvalidOperationException.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
        #endregion
    }
}
