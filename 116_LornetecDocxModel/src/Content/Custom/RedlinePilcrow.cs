/*
 * Stands for a pilcrow character inserted or deleted in a redline, written as a single styled run
 * whose text is the ¶ sign. It holds no state of its own, so the copy constructor and Clone keep
 * only what the base class copies.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Custom
{
    // A visual optimisation for redlines that need to have a mark pilcrow inserted/deleted.
    public class RedlinePilcrow : StyledDocxRunContent<RedlinePilcrow>
    {
        public RedlinePilcrow()
        {
        }

        public RedlinePilcrow(RedlinePilcrow other)
            : base(other)
        {
        }

        public override DocxContent Clone()
        {
            return new RedlinePilcrow(this);
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            return CreateRuns(part).Wrap(this.Revision);
        }

        private IEnumerable<XElement> CreateRuns(IModelPartContext part)
        {
            var rPr = this.GetStyledRun();
            var xName = this.Revision is Revision.Delete ? XNames.W.delText : XNames.W.t;
            // The text element takes a flag attribute and the pilcrow character. It is a delText
            // element for a deleted revision and a t element otherwise.
            rPr.Add(new XElement(xName,
                new XAttribute(DR.redlinePilcrow, ""),
                '¶'));
            yield return rPr;
        }

        public override string ToString()
        {
            // Gives the same single character that is written to the run.
            return '¶'.ToString();
        }
    }
}
