/*
 * Holds a paragraph's optional space before, space after and line spacing, parses them from a
 * w:spacing element, writes them back as attributes and merges a child style over a parent.
 * Merging is more than a per-field fallback. For each side, autospacing is resolved first, then
 * the line count, then the twips amount, and the line rule follows whichever level supplied Line.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;


namespace Lornetec.Docx.Model.Styles.Properties;


public sealed record ParagraphSpacing(
    int? Before,
    int? BeforeLines,
    bool? BeforeAutospacing,
    int? After,
    int? AfterLines,
    bool? AfterAutospacing,
    int? Line,
    LineSpacingRule? LineRule) : StyleProperty(XNames.W.spacing)
{
    public static ParagraphSpacing From(IReadOnlyXElement element)
    {
        return new ParagraphSpacing(
            Before: Conversions.ParseTwipsOrNull(element.Attribute(XNames.W.before)),
            BeforeLines: Conversions.ParseIntOrNull(element.Attribute(XNames.W.beforeLines)),
            BeforeAutospacing: Conversions.StOnOffToBool(element.Attribute(XNames.W.beforeAutospacing)),
            After: Conversions.ParseTwipsOrNull(element.Attribute(XNames.W.after)),
            AfterLines: Conversions.ParseIntOrNull(element.Attribute(XNames.W.afterLines)),
            AfterAutospacing: Conversions.StOnOffToBool(element.Attribute(XNames.W.afterAutospacing)),
            Line: Conversions.ParseTwipsOrNull(element.Attribute(XNames.W.line)),
            LineRule: Conversions.ParseEnumOrNull<LineSpacingRule>(element.Attribute(XNames.W.lineRule)));
    }


    public override XElement ToXElement()
    {
        return new XElement(
            this.XName,
            Conversions.ToAttributeIfNotNull(XNames.W.before, this.Before),
            Conversions.ToAttributeIfNotNull(XNames.W.beforeLines, this.BeforeLines),
            Conversions.ToAttributeIfNotNull(XNames.W.beforeAutospacing, this.BeforeAutospacing),
            Conversions.ToAttributeIfNotNull(XNames.W.after, this.After),
            Conversions.ToAttributeIfNotNull(XNames.W.afterLines, this.AfterLines),
            Conversions.ToAttributeIfNotNull(XNames.W.afterAutospacing, this.AfterAutospacing),
            Conversions.ToAttributeIfNotNull(XNames.W.line, this.Line),
            Conversions.ToAttributeIfNotNull(XNames.W.lineRule, this.LineRule));
    }


    internal override StyleProperty Merge(StyleProperty other)
    {
        // Throws InvalidCastException when other is a different property type.
        ParagraphSpacing child = (ParagraphSpacing)other;
        // The child's flag wins even when it is false, so a child can switch off a parent's
        // autospacing and let the explicit amounts through again.
        bool? beforeAutospacing = child.BeforeAutospacing ?? this.BeforeAutospacing;
        // Autospacing turned on at either level, parent or child, wins over explicit amounts: the line
        // count and the twips value are dropped so only one way of sizing the space before is
        // written.
        int? beforeLines = beforeAutospacing == true ? null : child.BeforeLines ?? this.BeforeLines;
        // The twips value survives only when autospacing is not on and no line count is set; a
        // child's BeforeLines therefore hides a parent's Before.
        int? before = beforeAutospacing == true || beforeLines.HasValue ? null : child.Before ?? this.Before;
        // The after side uses the same priority as the before side; for example, a parent
        // After=240 and a child AfterLines=100 without autospacing give AfterLines 100 and After
        // null.
        bool? afterAutospacing = child.AfterAutospacing ?? this.AfterAutospacing;
        int? afterLines = afterAutospacing == true ? null : child.AfterLines ?? this.AfterLines;
        int? after = afterAutospacing == true || afterLines.HasValue ? null : child.After ?? this.After;
        // The rule travels with Line. If the child sets Line, the child's rule is used, or the
        // enum's default value when the child gave none. For example, a parent Line=360 with a
        // rule and a child with only Line=240 yield 240 with default(LineSpacingRule), not the
        // parent's rule. A child LineRule without Line is ignored.
        LineSpacingRule? lineRule = child.Line.HasValue ? child.LineRule.GetValueOrDefault() : this.LineRule;
        int? line = child.Line ?? this.Line;
        return new ParagraphSpacing(before, beforeLines, beforeAutospacing, after, afterLines, afterAutospacing, line, lineRule);
    }
}
