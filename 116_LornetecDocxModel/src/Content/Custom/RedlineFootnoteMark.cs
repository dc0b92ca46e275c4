/*
 * Holds a footnote id and its display text as styled run content, and turns them into a single run
 * element for a redline. ToXElement builds that run through CreateRuns and passes the result to
 * Wrap with the content's revision. The copy constructor carries the id and text over on top of
 * what the base class copies, and Clone relies on it.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content.Custom
{
    // A visual optimisation for redlines that need to have a footnote mark added, so that the footnote mark appears
    // correctly in the diff.
    public class RedlineFootnoteMark : StyledDocxRunContent<RedlineFootnoteMark>
    {
        private readonly FootnoteId id;
        private readonly string value;

        public FootnoteId Id => id;

        public string Value => value;

        public RedlineFootnoteMark(FootnoteId id, string value)
        {
            this.id = id;
            this.value = value;
        }

        public RedlineFootnoteMark(RedlineFootnoteMark other)
            : base(other)
        {
            this.id = other.Id;
            this.value = other.Value;
        }

        public override DocxContent Clone()
        {
            return new RedlineFootnoteMark(this);
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            return CreateRuns(part).Wrap(this.Revision);
        }

        private IEnumerable<XElement> CreateRuns(IModelPartContext part)
        {
            var rPr = this.GetStyledRun();
            // A deleted revision puts the text in a delText element and every other revision uses
            // a plain t element, as WordprocessingML does for removed and present text.
            var xName = this.Revision is Revision.Delete ? XNames.W.delText : XNames.W.t;
            // The footnote id goes on the run itself as an attribute, next to the text element.
            rPr.Add(
                new XAttribute(DR.redlineFootnoteMark, id.Id),
                new XElement(xName, value));
            // CreateRuns is an iterator, so the run is only built when ToXElement's result is
            // enumerated, and each enumeration builds a new element.
            yield return rPr;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
