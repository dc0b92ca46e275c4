/*
 * Marks the end of a commented range inside block or paragraph content and writes it back as one
 * w:commentRangeEnd element. The comment id and the optional displacedByCustomXml value are fixed
 * at construction and have no setters, so Clone only needs to pass them to a new instance.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content
{
    public class CommentRangeEnd : DocxContent, IBlockContent, IParagraphContent
    {
        private readonly CommentId _id;
        private readonly DisplacedByCustomXml? _displacedByCustomXml;

        public CommentRangeEnd(CommentId id, DisplacedByCustomXml? displacedByCustomXml)
        {
            _id = id;
            _displacedByCustomXml = displacedByCustomXml;
        }

        public CommentId Id => _id;

        public DisplacedByCustomXml? DisplacedByCustomXml => _displacedByCustomXml;

        public override DocxContent Clone()
        {
            return new CommentRangeEnd(Id, DisplacedByCustomXml);
        }

        /// <summary>
        /// Yields exactly one element and ignores the part context; the optional
        /// displacedByCustomXml value goes through Conversions.ToAttributeIfNotNull instead of a
        /// plain XAttribute, so a null value is handled there.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext? part)
        {
            yield return
                new(
                    XNames.W.commentRangeEnd,
                    new XAttribute(XNames.W.id, Id),
                    Conversions.ToAttributeIfNotNull(XNames.W.displacedByCustomXml, DisplacedByCustomXml));
        }
    }
}
