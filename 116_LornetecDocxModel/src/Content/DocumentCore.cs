/*
 * Adapts the top-level document to the read-only document interface. Both constructors pass the
 * namespace declarations to the base class and call CodePackedScope.ExecutingInHouse before adding
 * content. One adds a single body, and the other adds any sequence of content nodes. The Body
 * property is read from the base class and converted with AsReadOnly, and the remaining members
 * forward to the base traversal.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Utilities;


    internal class DocumentCore
        : Document
        , IReadOnlyDocument
    {
        public DocumentCore(Body body, NamespaceDeclarations? declarations)
            : base(declarations)
        {
            CodePackedScope.ExecutingInHouse();

            this.Add(body);
        }


        /// <summary>
        /// This constructor is internal, so only code in this assembly can build a document from
        /// arbitrary content nodes instead of a single Body.
        /// </summary>
        internal DocumentCore(IEnumerable<IDocxContent> contents, NamespaceDeclarations? declarations)
            : base(declarations)
        {
            CodePackedScope.ExecutingInHouse();

            this.Add(contents);
        }

        IReadOnlyNamespaceDeclarations IReadOnlyDocument.NamespaceDeclarations
            => this.NamespaceDeclarations;


        IReadOnlyBody IReadOnlyDocument.Body => this.Body.AsReadOnly();

        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();


        /// <summary>
        /// Throws InvalidOperationException if no direct child has type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>()
            => base.Elements().OfType<T>().First();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements()
            => base.Elements().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>()
            => base.Elements().OfType<T>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants()
            => base.Descendants().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>()
            => base.Descendants().OfType<T>();
    }
}
