/*
 * Models a single endnote: an id, a notes type and block-level content such as paragraphs. It
 * serializes as a w:endnote element carrying a w:type attribute only when Type is not null, plus a
 * w:id attribute, followed by its children in order.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using Packaging;
    using Parsers;
    using Schema;
    using Xml;
    using Notes;
    using Ids;
    using Utilities.NetStandard.Extensions;

    public partial class Endnote : DocxContentContainer
    {
        /// <summary>
        /// Id and type are fixed at construction; only the child content can change.
        /// </summary>
        private readonly EndnoteId id;
        private readonly NotesType type;

        public EndnoteId Id => this.id;

        public NotesType Type => this.type;

        /// <summary>
        /// Copies the id, the type and the block content (content that already has a parent is cloned
        /// as it is added).
        /// </summary>
        protected Endnote(Endnote other)
            : this(other.Contents, other.Id, other.Type)
        {
        }

        public Endnote(IEnumerable<IBlockContent> content, EndnoteId id, NotesType type)
        {
            this.Add(content);
            this.id = id;
            this.type = type;
        }

        public IEnumerable<IBlockContent> Contents => this.Elements().Cast<IBlockContent>();

        public override DocxContent Clone() => new Endnote(this);

        public override DocxContentContainer CloneWithoutChildren()
        {
            // Keeps the id and type, so the shell can be refilled with different content.
            return new Endnote(Enumerable.Empty<IBlockContent>(), this.Id, this.Type);
        }
        
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            yield return new XElement(XNames.W.endnote,
                XNames.W.type.ToAttributeIfNotNull(this.Type?.ToString().ToCamelCase()),
                new XAttribute(XNames.W.id, this.Id),
                this.Elements().Select(e => e.ToXElement(part)).ToArray());
        }
    }
}
