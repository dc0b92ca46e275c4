/*
 * Accumulates run-property attributes and child elements by local name, with later applications
 * overriding earlier ones. With derives a layered copy, which lets nested text levels stack
 * without changing their parent. The sizing properties derive measurements from the stored
 * attributes, and ToRunPropertiesXml writes the result back out as an a:rPr element.
 */
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>Interprets default text styling fields needed to reserve chart text geometry conservatively.</summary>
internal sealed class ChartTextStyle
{
    private readonly Dictionary<string, string> attributes = [];
    private readonly Dictionary<string, OpenXmlElement> children = [];
    /// <summary>
    /// sz is in hundredths of a point, so "1800" gives 18. A missing or unparsable value gives 12.
    /// </summary>
    public double SizePoints => double.TryParse(Attribute("sz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value / 100.0 : 12.0;
    public bool Bold => Attribute("b") is "1" or "true";
    /// <summary>
    /// Example: 12 pt gives 14.4 and 20 pt gives 23.4.
    /// </summary>
    public double LineHeight => SizePoints < 18 ? SizePoints * 1.2 : SizePoints * 1.17;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string? Attribute(string name) => attributes.TryGetValue(name, out var value) ? value : null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ChartTextStyle With(OpenXmlElement? rPr)
    {
        // The receiver is left unchanged; the clone copies both maps before applying rPr on top.
        var clone = new ChartTextStyle();
        foreach (var (name, value) in attributes) clone.attributes[name] = value;
        foreach (var (name, child) in children) clone.children[name] = child;
        clone.Apply(rPr);
        return clone;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Apply(OpenXmlElement? rPr)
    {
        if (rPr is null) return;
        foreach (var attribute in rPr.GetAttributes()) attributes[attribute.LocalName] = attribute.Value;
        // Stores a clone of each child, so later edits to the source tree do not alter this style.
        foreach (var child in rPr.ChildElements) children[child.LocalName] = (OpenXmlElement)child.Clone();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetDefault(string name, string value)
    {
        // Fills the value only when it is absent, so defaults never override applied properties.
        if (!attributes.ContainsKey(name)) attributes[name] = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string ToRunPropertiesXml()
    {
        // Values are XML-escaped, and attributes are written in dictionary enumeration order
        // without a namespace prefix.
        var attrs = string.Concat(attributes.Select(a => $" {a.Key}=\"{System.Security.SecurityElement.Escape(a.Value)}\""));
        return $"<a:rPr xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"{attrs}>{string.Concat(children.Values.Select(c => c.OuterXml))}</a:rPr>";
    }
}
