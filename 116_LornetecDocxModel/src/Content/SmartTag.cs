using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// CT_SmartTagRun
    /// These runs contain information relating to smart tags, special markup tags which contain 
    /// custom XML element names and URI references pointing to custom schemas, etc. These 
    /// special text areas can then refer to different objects within a corporation such as locations,
    /// people, etc.
    /// </summary>
    /// <remarks>(ISO/IEC29500: 2008)</remarks>
    public class SmartTag : DocxContentContainer, IParagraphContent
    {
        private readonly string _elementName;
        private readonly string _uri;

        public string ElementName => _elementName;
        
        public string Uri => _uri;

        public override DocxContent Clone()
        {
            // The clone is shallow. The new tag holds the same child instances.
            return new SmartTag(Elements().Cast<IParagraphContent>(), ElementName, Uri);
        }

        public override DocxContentContainer CloneWithoutChildren()
        {
            return new SmartTag(System.Array.Empty<IParagraphContent>(), ElementName, Uri);
        }

        /// <summary>
        /// Each child's ToXElement returns a sequence. Select, unlike SelectMany, passes those
        /// sequences to XElement, and XElement flattens nested enumerables when adding content.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // The uri and element attributes are written only when not null.
            yield return new XElement(XNames.W.smartTag,
                Conversions.ToAttributeIfNotNull(XNames.W.uri, Uri),
                Conversions.ToAttributeIfNotNull(XNames.W.element, ElementName),
                Elements().Select(e => e.ToXElement(part)).ToArray()
            );
        }

        /// <summary>
        /// This sets only the name and uri. Subclasses built through it start with no children.
        /// </summary>
        protected SmartTag(string elementName, string uri)
        {
            _elementName = elementName;
            _uri = uri;
        }

        public SmartTag(IEnumerable<IParagraphContent> content, string elementName, string uri) : this(elementName, uri)
        {
            Add(content);
        }
    }
}
