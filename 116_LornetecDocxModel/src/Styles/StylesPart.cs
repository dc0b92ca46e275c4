/*
 * Loads a package's styles part into a StylesRoot model and writes it back. The StylesPart
 * constructor reads the part's XML through ModelPartContext and hands the root element to
 * StylePropertyContainerParser, and its properties then read straight from that parsed root. Flush
 * calls StylesRoot.ToXElement, which rebuilds a w:styles element from the stored defaults, latent
 * styles and style definitions, and replaces the part's XML with it. Changes to the model reach
 * the package only when Flush is called.
 */
namespace Lornetec.Docx.Model.Styles;

using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.SerializationTransforms;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Opc;
using Schema;
using Utilities;
using Xml;

public class StylesPart
{
    private readonly OpcPart Part;

    private readonly StylesRoot Root;        
        
    internal StylesPart(OpcPart part)
    {
        Part = part;
        // The XML root is null when ToXDocument returns null, and it is passed to the parser
        // unchanged.
        var xml = ModelPartContext.FromOpc(part).ToXDocument()?.Root;
        Root = StylePropertyContainerParser.ParseStyleDefinitionsRoot(xml);
    }

    public RunProperties? DocDefaultRunProperties => Root.DocDefaultRunProperties;

    public ParagraphProperties? DocDefaultParagraphProperties =>
        Root.DocDefaultParagraphProperties;

    public StyleDefinition? DefaultCharacterStyle => Root.DefaultCharacterStyle;

    public StyleDefinition? DefaultParagraphStyle => Root.DefaultParagraphStyle;

    public StyleDefinition? DefaultTableStyle => Root.DefaultTableStyle;

    public Dictionary<string, StyleDefinition>? StyleDefinitions => Root.StyleDefinitions;

    /// <summary>
    /// A null id, an unknown id and a missing dictionary all return defaultValue. For example,
    /// GetValueOrDefault("x", DefaultParagraphStyle) returns the default paragraph style when no
    /// style "x" exists.
    /// </summary>
    public StyleDefinition? GetValueOrDefault(
        string? styleId,
        StyleDefinition? defaultValue = null)
    {
        if (styleId is null)
        {
            return defaultValue;
        }

        var value = StyleDefinitions?.GetValueOrDefault(styleId);
        return value ?? defaultValue;
    }

    public void Flush()
    {
        ModelPackage.ReplaceXml(Part, Root.ToXElement());
    }
}

public class StylesRoot
{
    private readonly NamespaceDeclarations? NamespaceDeclarationsField;
    private readonly RunProperties? DocDefaultRunPropertiesField;
    private readonly ParagraphProperties? DocDefaultParagraphPropertiesField;
    private readonly StyleDefinition? DefaultCharacterStyleField;
    private readonly StyleDefinition? DefaultParagraphStyleField;
    private readonly StyleDefinition? DefaultTableStyleField;
    private readonly Dictionary<string, StyleDefinition>? StyleDefinitionsField;
    private readonly IReadOnlyXElement? LatentStyles;

    public NamespaceDeclarations? NamespaceDeclarations => NamespaceDeclarationsField;

    public RunProperties? DocDefaultRunProperties => DocDefaultRunPropertiesField;

    public ParagraphProperties? DocDefaultParagraphProperties =>
        DocDefaultParagraphPropertiesField;

    public StyleDefinition? DefaultCharacterStyle => DefaultCharacterStyleField;

    public StyleDefinition? DefaultParagraphStyle => DefaultParagraphStyleField;

    public StyleDefinition? DefaultTableStyle => DefaultTableStyleField;

    public Dictionary<string, StyleDefinition>? StyleDefinitions => StyleDefinitionsField;

    public StylesRoot(
        NamespaceDeclarations? namespaceDeclarations,
        RunProperties? docDefaultRunProperties,
        ParagraphProperties? docDefaultParagraphProperties,
        Dictionary<string, StyleDefinition> styleDefinitions,
        StyleDefinition? defaultCharacterStyle = null,
        StyleDefinition? defaultParagraphStyle = null,
        StyleDefinition? defaultTableStyle = null,
        IReadOnlyXElement? latentStyles = null)
    {
        NamespaceDeclarationsField = namespaceDeclarations;
        DocDefaultRunPropertiesField = docDefaultRunProperties;
        DocDefaultParagraphPropertiesField = docDefaultParagraphProperties;
        // The dictionary is stored by reference, so entries its holder adds later appear in
        // StyleDefinitions and in the serialized output.
        StyleDefinitionsField = styleDefinitions;
        DefaultCharacterStyleField = defaultCharacterStyle;
        DefaultParagraphStyleField = defaultParagraphStyle;
        DefaultTableStyleField = defaultTableStyle;
        LatentStyles = latentStyles;
    }

    /// <summary>
    /// Provides defaults for a document created with no styles.
    /// </summary>
    public static StylesRoot Empty => new(NamespaceDeclarations.Default, null, null, []);

    public XElement ToXElement()
    {
        // docDefaults is written when either default is set, and then always with both the
        // rPrDefault and pPrDefault wrappers. With only run defaults set, pPrDefault is written
        // empty.
        XElement? docDefaults = (DocDefaultRunProperties, DocDefaultParagraphProperties) is
            ({ }, _) or (_, { })
            ? new(
                XNames.W.docDefaults,
                new XElement(
                    XNames.W.rPrDefault,
                    DocDefaultRunProperties?.ToXElement()),
                new XElement(
                    XNames.W.pPrDefault,
                    DocDefaultParagraphProperties?.ToXElement()))
            : null;

        // Children follow this order: namespace attributes, docDefaults, latent styles, then each
        // style in dictionary order. A null docDefaults or LatentStyles adds nothing.
        // NamespaceDeclarations and StyleDefinitions are dereferenced here, so both must be
        // non-null.
        var result = new XElement(
            XNames.W.styles,
            NamespaceDeclarations!.ToXAttributes().ToArray(),
            docDefaults,
            LatentStyles,
            StyleDefinitions!.Values.Select(s => s.ToXElement()).ToArray());

        // Runs in place on the finished tree, so it reaches every element added above.
        new AddConsecutiveRevisionIds().Postprocess(result);

        return result;
    }
}
