/*
 * Exposes a mutable footnotes container through its read-only interfaces by explicitly
 * implementing each member as a forward to the inherited one. The sequence members use Cast, which
 * is deferred and throws InvalidCastException only when enumeration reaches a child that lacks the
 * read-only interface. The generic variants use OfType instead and silently skip items that do not
 * match. Element<T> calls First, so it throws InvalidOperationException when no child is of type
 * T. Parent uses a direct cast: a null parent stays null, but a parent that is not a read-only
 * container throws.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    /// <inheritdoc cref="IReadOnlyFootnotes" />
    internal class FootnotesCore:
        Footnotes,
        IReadOnlyFootnotes
    {
        /// <summary>
        /// Constructor allowing the core object to handle its own logic.
        /// </summary>
        /// <param name="content">Element content</param>
        /// <param name="declarations">Namespace declarations.</param>
        public FootnotesCore(
            IEnumerable<Footnote> content, 
            NamespaceDeclarations declarations)
            : base(declarations)
        {
            // Footnotes are added in the constructor body, after the base constructor has received
            // the namespace declarations. The caller gets a populated container without a separate
            // add call.
            Add(content);
        }

        /// <inheritdoc cref="NamespaceDeclarations" />
        IReadOnlyNamespaceDeclarations
            IReadOnlyFootnotes
            .NamespaceDeclarations
            => NamespaceDeclarations;

        /// <inheritdoc cref="Content" />
        IEnumerable<IReadOnlyFootnote>
            IReadOnlyFootnotes
            .Content
            => Content.Cast<IReadOnlyFootnote>();

        /// <inheritdoc />
        IReadOnlyDocxContentContainer
            IReadOnlyDocxContent
            .Parent
            => (IReadOnlyDocxContentContainer)Parent;

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContent
            .ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContent
            .Ancestors()
            => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContent
            .Ancestors<T>()
            => Ancestors().OfType<T>();

        /// <inheritdoc />
        T
            IReadOnlyDocxContentContainer
            .Element<T>()
            => Elements().OfType<T>().First();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContentContainer
            .Elements()
            => Elements().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContentContainer
            .Elements<T>()
            => Elements().OfType<T>();

        /// <inheritdoc />
        IEnumerable<IReadOnlyDocxContent>
            IReadOnlyDocxContentContainer
            .Descendants()
            => Descendants().Cast<IReadOnlyDocxContent>();

        /// <inheritdoc />
        IEnumerable<T>
            IReadOnlyDocxContentContainer
            .Descendants<T>()
            => Descendants().OfType<T>();
    }
}
