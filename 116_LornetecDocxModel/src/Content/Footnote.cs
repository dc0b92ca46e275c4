namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Ids;
    using Lornetec.Docx.Model.Notes;
    using Lornetec.Docx.Model.Packaging;
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Utilities.NetStandard.Extensions;
    using Lornetec.Xml;
    using JetBrains.Annotations;

    /// <summary>
    /// A footnotes-style <see cref="Note" />; that is, one that is placed at the end of the page.
    /// </summary>
    /// <seealso cref="Note" />
    public partial class Footnote : DocxContentContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Footnote" /> class.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="type">The type.</param>
        /// <summary>
        /// Copies the id, the type and the block content (content that already has a parent is cloned
        /// as it is added).
        /// </summary>
        protected Footnote(Footnote other)
            : this(other.Contents, other.Id, other.Type)
        {
        }

        public Footnote([NotNull] IEnumerable<IBlockContent> content, FootnoteId id, NotesType type)
        {
            // Content is added before Id and Type are set. None of the three inputs is checked
            // here.
            this.Add(content);
            this.Id = id;
            this.Type = type;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public FootnoteId Id { get; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public NotesType Type { get; }

        /// <summary>
        /// Gets the contents.
        /// </summary>
        /// <value>The contents.</value>
        public IEnumerable<IBlockContent> Contents => this.Elements().Cast<IBlockContent>();

        /// <summary>
        /// Returns a clone of this <see cref="T:Lornetec.Docx.Model.DocxContent" />.
        /// </summary>
        /// <returns>
        /// A clone of this instance.
        /// </returns>
        public override DocxContent Clone() => new Footnote(this);

        /// <inheritdoc />
        public override DocxContentContainer CloneWithoutChildren() => new Footnote(System.Array.Empty<IBlockContent>(), this.Id, this.Type);

        /// <summary>
        /// Returns a serializable version of this instance as an <c>OPCPart</c>.
        /// </summary>
        /// <param name="part">The part context that is used to set rIds appropiately</param>
        /// <returns>
        /// A <see cref="OpcPart" /> equivalent of this <see cref="T:Lornetec.Docx.Model.DocxContent" />.
        /// </returns>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // A null Type leaves out w:type; otherwise the enum name is camel-cased, so a member
            // called ContinuationSeparator becomes "continuationSeparator". The Id is written
            // through its own ToString.
            yield return new XElement(
                XNames.W.footnote,
                XNames.W.type.ToAttributeIfNotNull(this.Type?.ToString().ToCamelCase()),
                new XAttribute(XNames.W.id, this.Id),
                this.Elements().Select(e => e.ToXElement(part)).ToArray());
        }
    }
}
