/*
 * Holds the styles of a styles part keyed by style id, plus the document-wide default run and
 * paragraph properties and the default character, paragraph and table styles. From reads
 * docDefaults and the style elements from the part's root and hands them to the constructor. The
 * constructor builds each definition once, and every later lookup only reads the dictionary. A
 * missing part yields empty defaults and no styles.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using JetBrains.Annotations;

namespace Lornetec.Docx.Format.Styles;

/// <summary>
/// Maps the to <c>CT_Styles</c> complex type: https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.styles
/// Schema: https://learn.microsoft.com/en-us/openspecs/office_standards/ms-docx/34ab9edf-1ed1-44bb-8fc9-6ced5703e68b
/// </summary>
[PublicAPI]
public class StyleDefinitions
{
    public RunProperties DocDefaultRunProperties { get; }
    public ParagraphProperties DocDefaultParagraphProperties { get; }
    public StyleDefinition DefaultCharacterStyle { get; }
    public StyleDefinition DefaultParagraphStyle { get; }
    public StyleDefinition DefaultTableStyle { get; }
    /// <summary>
    /// Keyed by styleId; styles without a non-empty id never get an entry.
    /// </summary>
    private readonly Dictionary<string, StyleDefinition> _styleDefinitions;

    private StyleDefinitions(
        IReadOnlyXElement? defaultRunProperties,
        IReadOnlyXElement? defaultParagraphProperties,
        IEnumerable<IReadOnlyXElement> styles)
    {
        // Styles with a missing or empty styleId are filtered out first, so the AssertNotNull in
        // the key selector only sees elements that have the attribute.
        _styleDefinitions = styles
            .Where(s => !string.IsNullOrEmpty(s.Attribute(XNames.W.styleId)?.Value))
            .ToDictionaryIgnoringDoubles(style => style.Attribute(XNames.W.styleId).AssertNotNull().Value, StyleDefinition.From);

        // Absent defaults fall back to Empty instances, so these two properties are never null.
        DocDefaultRunProperties = defaultRunProperties is not null ? RunProperties.From(defaultRunProperties) : RunProperties.Empty;
        DocDefaultParagraphProperties = defaultParagraphProperties is not null ? ParagraphProperties.From(defaultParagraphProperties) : ParagraphProperties.Empty;

        // Each default is null when no kept style of that type is marked default. If several are
        // marked, the first in dictionary enumeration order is taken.
        DefaultCharacterStyle = _styleDefinitions.Values.FirstOrDefault(style => style is { Type: StyleDefinitionType.Character, IsDefault: true });
        DefaultParagraphStyle = _styleDefinitions.Values.FirstOrDefault(style => style is { Type: StyleDefinitionType.Paragraph, IsDefault: true });
        DefaultTableStyle = _styleDefinitions.Values.FirstOrDefault(style => style is { Type: StyleDefinitionType.Table, IsDefault: true });
    }

    internal static StyleDefinitions From(IReadOnlyDocxPart? stylesPart)
    {
        if (stylesPart is null)
        {
            // With no part there are no styles, so all three default style properties end up null.
            return new StyleDefinitions(null, null, Enumerable.Empty<IReadOnlyXElement>());
        }

        var root = stylesPart.XRoot.AssertNotNull();

        var defaultStyles = root.Element(XNames.W.docDefaults);
        // Each step is null-conditional, so a missing docDefaults, rPrDefault or rPr leaves the
        // value null and the constructor uses Empty.
        var defaultRunProperties = defaultStyles?.Element(XNames.W.rPrDefault)?.Element(XNames.W.rPr);
        var defaultParagraphProperties = defaultStyles?.Element(XNames.W.pPrDefault)?.Element(XNames.W.pPr);

        var styles = root.Elements(XNames.W.style);

        return new StyleDefinitions(defaultRunProperties, defaultParagraphProperties, styles);
    }

    public bool TryGetDefinition(string styleId, [NotNullWhen(true)] out StyleDefinition? definition)
    {
        return _styleDefinitions.TryGetValue(styleId, out definition);
    }

    public StyleDefinition? GetValueOrDefault(string styleId, StyleDefinition? defaultValue = null)
    {
        // A null id returns defaultValue without touching the dictionary, and an unknown id also
        // returns defaultValue.
        return styleId is not null ? _styleDefinitions.ValueOrDefault(styleId) ?? defaultValue : defaultValue;
    }

    /// <summary>
    /// Unlike GetValueOrDefault, the indexer reads the dictionary directly, so an unknown id throws
    /// KeyNotFoundException.
    /// </summary>
    public StyleDefinition this[string styleId] => _styleDefinitions[styleId];
    public IEnumerable<string> Names => _styleDefinitions.Keys;
    public IEnumerable<StyleDefinition> Definitions => _styleDefinitions.Values;
}
