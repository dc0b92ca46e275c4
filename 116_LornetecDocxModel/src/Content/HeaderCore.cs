/*
 * Gives a header of block-level content a read-only face: every explicit interface member forwards
 * to the inherited member of the same name and converts the result. Content and Elements cast each
 * child lazily, so a child without the matching read-only interface raises InvalidCastException
 * only when enumeration reaches it. Ancestors<T>, Elements<T> and Descendants<T> filter with
 * OfType instead. Element<T> relies on First, so it throws when no child of type T exists. The
 * Parent cast passes a null parent through and throws for a parent of any other kind.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyHeader" />
    internal class HeaderCore:
        Header,
        IReadOnlyHeader
    {
        /// <summary>
        /// Constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="content">Element content</param>
        /// <param name="declarations">Namespace declarations.</param>
        public HeaderCore(
            IEnumerable<IBlockContent> content,
            NamespaceDeclarations declarations)
            : base(declarations)
        {
            // The block content is attached here rather than passed to the base, since the base
            // constructor receives only the namespace declarations. The sequence is handed to the
            // inherited Add unchanged.
            Add(content);
        }

        /// <inheritdoc cref="NamespaceDeclarations" />
        IReadOnlyNamespaceDeclarations
            IReadOnlyHeader.NamespaceDeclarations
            => NamespaceDeclarations;

        /// <inheritdoc cref="Content" />
        IEnumerable<IReadOnlyBlockContent>
            IReadOnlyHeader.Content
            => Content.Cast<IReadOnlyBlockContent>();

        /// <inheritdoc />
        IReadOnlyDocxContentContainer
            IReadOnlyDocxContent.Parent
            => (IReadOnlyDocxContentContainer)Parent;

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContent.Ancestors()
            => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContent.Ancestors<T>()
            => Ancestors().OfType<T>();

        /// <inheritdoc />
        T
            IReadOnlyDocxContentContainer.Element<T>()
            => Elements().OfType<T>().First();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContentContainer.Elements()
            => Elements().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContentContainer.Elements<T>()
            => Elements().OfType<T>();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContentContainer.Descendants()
            => Descendants().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContentContainer.Descendants<T>()
            => Descendants().OfType<T>();
    }
}
