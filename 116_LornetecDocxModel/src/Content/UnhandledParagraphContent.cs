/*
 * Keeps a paragraph-level XML element that the model does not interpret, so it can be written back
 * unchanged. Unlike the block form it carries no revision, and copies share the same read-only
 * element.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Packaging;
using log4net;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public class UnhandledParagraphContent : DocxContent, IParagraphContent
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UnhandledParagraphContent));

        private readonly IReadOnlyXElement xml;

        /// <summary>
        /// Shares the read-only XML with the source.
        /// </summary>
        protected UnhandledParagraphContent(UnhandledParagraphContent other)
            : this(other.Xml)
        {
        }

        public UnhandledParagraphContent(IReadOnlyXElement xml)
        {
            this.xml = xml;
        }

        public IReadOnlyXElement Xml => xml;

        public XName Name => Xml.Name;

        public override DocxContent Clone() => new UnhandledParagraphContent(Xml);

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // A fresh clone is yielded on each call, so the output tree never holds the shared
            // element.
            yield return Xml.Clone();
        }
    }
}
