/*
 * Builds a footer from block content and namespace declarations and exposes it through
 * IReadOnlyFooter. The base class receives only the declarations, and the content is then added
 * through the inherited Add. The explicit interface members adapt the namespace declarations,
 * content and tree navigation to read-only types; the Cast-based members throw on an incompatible
 * node, while the OfType-based members filter such nodes out.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Notes;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal class FooterCore : Footer, IReadOnlyFooter
    {
        /// <summary>
        /// The constructor works in two steps: the base class is initialised with the declarations
        /// alone, and then the body adds the blocks.
        /// </summary>
        public FooterCore(IEnumerable<IBlockContent> content, NamespaceDeclarations declarations)
            : base(declarations)
        {
            // The block content is attached only after base construction, through Add.
            Add(content);
        }

        /// <summary>
        /// Returns the same declarations object, typed as its read-only interface.
        /// </summary>
        IReadOnlyNamespaceDeclarations IReadOnlyFooter.NamespaceDeclarations => NamespaceDeclarations;

        /// <summary>
        /// Content is cast lazily, so an item that does not implement IReadOnlyBlockContent throws
        /// only when enumeration reaches it.
        /// </summary>
        IEnumerable<IReadOnlyBlockContent> IReadOnlyFooter.Content => Content.Cast<IReadOnlyBlockContent>();

        #region IReadOnlyDocxContentContainer
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// First throws InvalidOperationException when the footer has no direct child of type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        /// <summary>
        /// Enumerates the whole subtree below the footer, not just its direct children.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
        #endregion
    }
}
