/*
 * Holds a block-level XML element that the model does not interpret, and writes it back out
 * wrapped with any revision set on it. The element is kept read-only and shared between copies;
 * each write clones it, so output trees never hold the stored XML itself.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using log4net;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public class UnhandledBlockContent : DocxContent, IBlockContent
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UnhandledBlockContent));

        private readonly IReadOnlyXElement xml;
        private Revision revision;

        /// <summary>
        /// Shares the read-only XML with the source.
        /// </summary>
        protected UnhandledBlockContent(UnhandledBlockContent other)
            : this(other.Xml)
        {
        }

        public UnhandledBlockContent(IReadOnlyXElement xml)
        {
            this.xml = xml;
        }

        public IReadOnlyXElement Xml => xml;

        public XName Name => Xml.Name;

        public Revision Revision
        {
            get => revision;
            set => revision = value;
        }

        /// <summary>
        /// The clone shares the same read-only XML and carries over the revision.
        /// </summary>
        public override DocxContent Clone() =>
            new UnhandledBlockContent(Xml)
            {
                Revision = Revision
            };

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            yield return Xml.Clone().Wrap(Revision);
        }
    }
}
