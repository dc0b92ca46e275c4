/*
 * Models one text piece of an Office Math run and serialises it as m:r. Its fluent setters and the
 * interface members all update the same properties, which ToXElement reads back when writing the
 * run.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Content.Math;

public partial class MathText : DocxContent, IStyledRunContent, IRedlineHiddenAnnotation, IRunProvenance, IStyledMathRunContent, IRevisable, IRevisionPropagator
{
    public MathText(string value)
    {
        Value = value;
        // Style is non-null from the start, and an empty style is left out of the output.
        Style = new Style<RunProperties>() { Properties = RunProperties.Empty };
    }

    public string Value { get; }


    public MathElementProperties? MathStyle { get; set; }

    /// <summary>
    /// Explicit interface members forward to the public setters, so chaining on a MathText keeps
    /// the concrete type.
    /// </summary>
    IStyledMathRunContent? IStyledMathRunContent.SetMathStyle(MathElementProperties? style) => SetMathStyle(style);
    public MathText SetMathStyle(MathElementProperties? properties)
    {
        MathStyle = properties;
        return this;
    }

    public Style<RunProperties>? Style { get; set; }
    IStyledRunContent? IStyledRunContent.SetStyle(Style<RunProperties>? style) => SetStyle(style);
    public MathText SetStyle(Style<RunProperties>? style)
    {
        // Passing null resets to an empty style rather than clearing it.
        Style = style ?? new Style<RunProperties>() { Properties = RunProperties.Empty };
        return this;
    }

    public Revision? Revision { get; set; }
    DocxContent IRevisionPropagator.SetRevision(Revision? tag) => SetRevision(tag);
    public MathText SetRevision(Revision? tag)
    {
        Revision = tag;
        return this;
    }


    public bool RedlineHidden { get; set; }
    public IReadOnlyList<string> RunIds { get; set; } = [];

    public override DocxContent Clone() => new MathText(this);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        // Child order: hidden-text attribute only when RedlineHidden, math properties, run
        // properties unless empty, then m:t, whose whitespace attribute is derived from Value.
        yield return new XElement(M.r,
            RedlineHidden ? new XAttribute(DR.hiddenText, "1") : null,
            MathStyle?.ToXElement(),
            Style.IsEmpty ? null : Style?.ToXElement(),
            new XElement(M.t, XML.PreserveWhitespaceAttr(Value), Value)
            ).Wrap(Revision);
    }

    public override string ToString()
    {
        return Value;
    }
}
