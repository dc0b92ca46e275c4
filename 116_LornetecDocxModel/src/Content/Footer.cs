namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Packaging;
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Xml;
    using JetBrains.Annotations;

    /// <summary>
    /// Represents the object that is displayed in the footer of a document section.
    /// </summary>
    /// <seealso cref="Lornetec.Docx.Model.DocxContentContainer" />
    public class Footer : DocxContentContainer
    {
        /// <summary>
        /// Namespace definitions to be used when serializing.
        /// </summary>
        private readonly NamespaceDeclarations namespaceDeclarations;

        /// <summary>
        /// Initializes a new instance of the <see cref="Footer" /> class.
        /// </summary>
        /// <param name="namespaceDeclarations">The namespace declarations.</param>
        protected Footer([NotNull] NamespaceDeclarations namespaceDeclarations) => this.namespaceDeclarations = namespaceDeclarations;

        /// <summary>
        /// Initializes a new instance of the <see cref="Footer" /> class.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="declarations">The namespace declarations.</param>
        /// <summary>
        /// An empty footer that declares the default WordprocessingML namespaces, for a part that is
        /// missing or parses to nothing.
        /// </summary>
        public Footer()
            : this(System.Array.Empty<IBlockContent>(), NamespaceDeclarations.Default)
        {
        }

        public Footer([NotNull] IEnumerable<IBlockContent> content, [NotNull] NamespaceDeclarations declarations)
            : this(declarations)
        {
            // The protected constructor only sets the declarations; this one also adds the block
            // content. Both keep the declarations exactly as given, with no copy.
            this.Add(content);
        }

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <value>The content.</value>
        public IEnumerable<IBlockContent> Content => this.Elements().Cast<IBlockContent>();

        /// <summary>
        /// Namespace definitions to be used when serializing.
        /// </summary>
        /// <value>The namespace declarations.</value>
        public NamespaceDeclarations NamespaceDeclarations => this.namespaceDeclarations;

        /// <summary>
        /// Returns a clone of this <see cref="T:Lornetec.Docx.Model.DocxContent" />.
        /// </summary>
        /// <returns>
        /// A clone of this instance.
        /// </returns>
        public override DocxContent Clone() => new Footer(this.Content, this.NamespaceDeclarations);

        /// <inheritdoc />
        public override DocxContentContainer CloneWithoutChildren() => new Footer(System.Array.Empty<IBlockContent>(), this.NamespaceDeclarations);

        /// <summary>
        /// Returns a serializable version of this instance as an <c>OPCPart</c>.
        /// </summary>
        /// <param name="part">The part context that is used to set rIds appropiately</param>
        /// <returns>
        /// A <see cref="OpcPart" /> equivalent of this <see cref="T:Lornetec.Docx.Model.DocxContent" />.
        /// </returns>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // The namespace declarations go on the root ftr element, so prefixes used by the
            // children resolve when the footer is saved as its own part. Each child may return
            // several elements, and the nested sequences are flattened when the XElement is built.
            yield return new XElement(
                XNames.W.ftr,
                this.namespaceDeclarations.ToXAttributes().ToArray(),
                this.Elements().Select(e => e.ToXElement(part)).ToArray());
        }
    }
}
