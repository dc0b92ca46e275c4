/*
 * Holds the instruction text of a field code as styled run content and writes it inside a run
 * built from its style. The run is then wrapped according to its revision.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using IOPath = System.IO.Path;

namespace Lornetec.Docx.Model.Content;

public class InstrText : StyledDocxRunContent<InstrText>
{
    public string Value { get; }

    public InstrText(string value)
    {
        Value = value;
    }

    /// <summary>
    /// Copies the base state through base(other) and then copies the text.
    /// </summary>
    public InstrText(InstrText other)
        : base(other)
    {
        Value = other.Value;
    }

    public override DocxContent Clone() => new InstrText(this);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        var styledRun = this.GetStyledRun();
        XElement textElement;
        // Only a Delete revision switches to w:delInstrText; any other revision, or none, writes
        // w:instrText.
        if (Revision is Revision.Delete)
        {
            textElement = new XElement(
                XNames.W.delInstrText,
                XNames.XML.PreserveWhitespaceAttr(Value),
                Value
            );
        }
        else
        {
            textElement = new XElement(
                XNames.W.instrText,
                XNames.XML.PreserveWhitespaceAttr(Value),
                Value
            );
        }
        styledRun.Add(textElement);

        // The text goes inside the styled run first, and only then is the run wrapped according to
        // Revision.
        yield return styledRun.Wrap(Revision);
    }
}
