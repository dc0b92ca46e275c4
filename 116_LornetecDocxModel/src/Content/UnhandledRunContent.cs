/*
 * Carries an uninterpreted run-level XML element inside a styled run, so its run properties and
 * revision are kept when the document is written. Output is built by adding a clone of the stored
 * element to the run from GetStyledRun and wrapping that run with the revision.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using log4net;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public class UnhandledRunContent : StyledDocxRunContent<UnhandledRunContent>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UnhandledRunContent));

        private readonly IReadOnlyXElement xml;

        public IReadOnlyXElement Xml => xml;

        public XName Name => Xml.Name;

        public UnhandledRunContent(IReadOnlyXElement xml)
        {
            this.xml = xml;
        }

        /// <summary>
        /// Styling comes from the base copy; the XML reference is shared, not cloned.
        /// </summary>
        public UnhandledRunContent(UnhandledRunContent other) : base(other)
        {
            xml = other.Xml;
        }

        public override DocxContent Clone() => new UnhandledRunContent(this);

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var run = GetStyledRun();
            run.Add(Xml.Clone());
            yield return run.Wrap(Revision);
        }
    }
}
