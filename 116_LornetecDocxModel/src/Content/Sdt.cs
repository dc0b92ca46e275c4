/*
 * Models a structured document tag (a container of child content plus two property blocks) and
 * writes it out as WordprocessingML elements. The abstract Sdt holds the shared state and the
 * serialization. ParagraphSdtCore and BlockSdtCore differ only in which child kind their public
 * constructor accepts and in the marker interface each implements. Serialization reads the
 * inherited Revision: with none it emits a single sdt element, and with an insert or delete it
 * surrounds the sdt's opening and closing tags with paired custom-XML range markers. Clones take
 * their property blocks and Revision from the source instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public abstract class Sdt : RevisableDocxContentContainer<Sdt>
    {
        /// <summary>
        /// Set once in the constructor. ToXElement reads IsEmpty on this field, so it must not be
        /// null.
        /// </summary>
        private readonly SdtProperties _properties;
        /// <summary>
        /// Same rule as the properties field: it is read through IsEmpty during serialization, so
        /// it must be non-null.
        /// </summary>
        private readonly SdtEndProperties _endProperties;

        public SdtProperties Properties => _properties;

        public SdtEndProperties EndProperties => _endProperties;

        /// <summary>
        /// Revision is left at its inherited default here. Cloning code sets it afterwards through
        /// the property.
        /// </summary>
        protected Sdt(SdtProperties properties, SdtEndProperties endProperties, IEnumerable<IDocxContent> content)
        {
            _properties = properties;
            _endProperties = endProperties;
            // Children are appended only after both property fields are assigned.
            Add(content);
        }

        /// <summary>
        /// This is an iterator, so nothing is built until the caller enumerates it. Every
        /// enumeration creates new GUIDs, so two passes over the same Sdt give different marker
        /// ids.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // Revision selects the output shape. Null writes a bare sdt, while an insert or delete
            // brackets it in tracked-range markers. Any other Revision subtype is written as a
            // bare sdt too.
            switch (Revision)
            {
                case null:
                default:
                    // Empty property blocks become null, and XElement ignores null content, so
                    // they are left out. Each child may yield several elements; SelectMany
                    // flattens them into sdtContent in child order.
                    yield return new XElement(XNames.W.sdt,
                        _properties.IsEmpty ? null : _properties.ToXElement(),
                        _endProperties.IsEmpty ? null : _endProperties.ToXElement(),
                        new XElement(XNames.W.sdtContent,
                            Elements().SelectMany(e => e.ToXElement(part)).ToArray()
                        )
                    );
                    break;
                case Revision.Insert rev:
                {
                    // There are two id pairs. revId links the marker before the sdt to the end
                    // marker at the start of sdtContent. endId links the marker at the end of
                    // sdtContent to the end marker after the sdt. The tracked ranges therefore
                    // cover the sdt's opening and closing tags, not the children between them.
                    var revId = Guid.NewGuid();
                    var endId = Guid.NewGuid();
                    // Any w:id the revision carries is dropped, so each marker carries only its
                    // new GUID id. The query is deferred, so it runs again for each of the two
                    // start markers that use it.
                    var attributes = rev.Attributes().WhereNotNull().Where(a => a.Name != XNames.W.id);
                    // An insert yields three top-level elements in order: this start marker, the
                    // sdt, then the closing end marker.
                    yield return new XElement(XNames.W.customXmlInsRangeStart,
                        attributes,
                        new XAttribute(XNames.W.id, revId));
                    yield return new XElement(XNames.W.sdt,
                        _properties.IsEmpty ? null : _properties.ToXElement(),
                        _endProperties.IsEmpty ? null : _endProperties.ToXElement(),
                        new XElement(XNames.W.sdtContent,
                            new XElement(XNames.W.customXmlInsRangeEnd,
                                new XAttribute(XNames.W.id, revId)),
                            Elements().SelectMany(e => e.ToXElement(part)).ToArray(),
                            new XElement(XNames.W.customXmlInsRangeStart,
                                attributes,
                                new XAttribute(XNames.W.id, endId))
                        )

                    );
                    // This closes the endId range opened inside sdtContent, so the range reaches
                    // past the sdt's closing tag.
                    yield return new XElement(XNames.W.customXmlInsRangeEnd,
                        new XAttribute(XNames.W.id, endId));
                    break;
                }
                case Revision.Delete rev:
                {
                    // These mirror the insert case with Del marker names. Here id is the outer
                    // pair around the opening tags, and revId is the pair around the closing tags.
                    var id = Guid.NewGuid();
                    var revId = Guid.NewGuid();
                    var attributes = rev.Attributes().WhereNotNull().Where(a => a.Name != XNames.W.id);
                    yield return new XElement(XNames.W.customXmlDelRangeStart,
                        attributes,
                        new XAttribute(XNames.W.id, id));
                    yield return new XElement(XNames.W.sdt,
                        _properties.IsEmpty ? null : _properties.ToXElement(),
                        _endProperties.IsEmpty ? null : _endProperties.ToXElement(),
                        new XElement(XNames.W.sdtContent,
                            new XElement(XNames.W.customXmlDelRangeEnd,
                                new XAttribute(XNames.W.id, id)),
                            Elements().SelectMany(e => e.ToXElement(part)).ToArray(),
                            new XElement(XNames.W.customXmlDelRangeStart,
                                attributes,
                                new XAttribute(XNames.W.id, revId))
                        )
                    );
                    yield return new XElement(XNames.W.customXmlDelRangeEnd,
                        new XAttribute(XNames.W.id, revId));
                    break;
                }
            }
        }
    }

    /// <summary>
    ///     Represents an SDT (Structured Document Tag) that contains paragraph content.
    ///     It allows the user to interact with its content.
    ///     Can be modified in Word via the "Rich Text Content Control" / "Plain Text Content Control" feature.
    /// </summary>
    internal sealed class ParagraphSdtCore : Sdt, IParagraphContent
    {
        public ParagraphSdtCore(SdtProperties properties, SdtEndProperties endProperties, IEnumerable<IParagraphContent> content) : base(properties, endProperties, content)
        {
        }

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        private ParagraphSdtCore(Sdt other) : base(other.Properties, other.EndProperties, other.Elements().Cast<IDocxContent>())
        {
            // The base constructor does not take a Revision, so it is copied here. Without it, a
            // clone of a tracked sdt would serialize as a bare sdt.
            Revision = other.Revision;
        }

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        public override DocxContent Clone()
        {
            return new ParagraphSdtCore(this);
        }

        public override DocxContentContainer CloneWithoutChildren()
        {
            // Keeps the property blocks and Revision but starts with no children.
            return new ParagraphSdtCore(Properties, EndProperties,
                Array.Empty<IParagraphContent>()) {Revision = Revision};
        }
    }

    /// <summary>
    ///     Represents an SDT (Structured Document Tag) that contains blocks.
    ///     It allows the user to interact with its content.
    ///     Can be modified in Word via the Developer -> "Controls" -> "Rich Text Content Control" feature.
    /// </summary>
    internal sealed class BlockSdtCore : Sdt, IBlockContent
    {
        /// <summary>
        /// Accepting only IBlockContent restricts what this sdt can hold through public
        /// construction.
        /// </summary>
        public BlockSdtCore(SdtProperties properties, SdtEndProperties endProperties, IEnumerable<IBlockContent> content) : base(properties, endProperties, content)
        {
        }
        
        /// <summary>
        /// Clones this instance.
        /// </summary>
        private BlockSdtCore(Sdt other) : base(other.Properties, other.EndProperties, other.Elements().Cast<IDocxContent>())
        {
            // As in the paragraph variant, Revision is copied after the base constructor so the
            // clone keeps its tracked-change wrapping.
            Revision = other.Revision;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public override DocxContent Clone() => new BlockSdtCore(this);

        public override DocxContentContainer CloneWithoutChildren() => new BlockSdtCore(Properties, EndProperties, Array.Empty<IBlockContent>()) { Revision = Revision };
    }
}
