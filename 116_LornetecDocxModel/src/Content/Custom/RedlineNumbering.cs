/*
 * Holds replacement numbering text as styled run content and writes it as one run marked as
 * redline numbering. ToXElement builds the run in CreateRuns and wraps it according to the
 * revision, and Clone copies the text through the copy constructor.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Custom
{
    // A visual optimisation for redlines that need to have the existing numbering text or suffix changed.
    public class RedlineNumbering : StyledDocxRunContent<RedlineNumbering>
    {
        private readonly string value;

        public string Value => value;

        public RedlineNumbering(string value)
        {
            this.value = value;
        }

        public RedlineNumbering(RedlineNumbering other)
            : base(other)
        {
            this.value = other.Value;
        }

        public override DocxContent Clone()
        {
            return new RedlineNumbering(this);
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            return CreateRuns(part).Wrap(this.Revision);
        }

        private IEnumerable<XElement> CreateRuns(IModelPartContext part)
        {
            var rPr = this.GetStyledRun();
            var xName = this.Revision is Revision.Delete ? XNames.W.delText : XNames.W.t;
            // Here the marker attribute sits on the text element, not on the run, and it carries
            // an empty value. The element name is delText for a deleted revision and t otherwise.
            rPr.Add(new XElement(xName, 
                new XAttribute(DR.redlineNumbering, ""),
                value));
            // Because this is an iterator, each enumeration of ToXElement's result builds a fresh
            // run.
            yield return rPr;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
