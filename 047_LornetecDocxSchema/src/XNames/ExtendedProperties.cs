using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names from the extended-properties part, which holds application statistics such as pages, words
/// and characters. All share one namespace, so lookups only match elements in it.
/// </summary>
public static class ExtendedProperties
{
    /// <summary>
    /// Declared before every name: static initializers run in textual order, so a name placed above
    /// this would combine with an unset namespace.
    /// </summary>
    private static readonly XNamespace EPNamespace =
        "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";

    public static readonly XName Application = ExtendedProperties.EPNamespace + "Application";
    public static readonly XName AppVersion = ExtendedProperties.EPNamespace + "AppVersion";
    public static readonly XName Characters = ExtendedProperties.EPNamespace + "Characters";
    public static readonly XName CharactersWithSpaces = ExtendedProperties.EPNamespace + "CharactersWithSpaces";
    public static readonly XName Company = ExtendedProperties.EPNamespace + "Company";
    public static readonly XName DocSecurity = ExtendedProperties.EPNamespace + "DocSecurity";
    public static readonly XName HeadingPairs = ExtendedProperties.EPNamespace + "HeadingPairs";
    public static readonly XName HiddenSlides = ExtendedProperties.EPNamespace + "HiddenSlides";
    public static readonly XName HLinks = ExtendedProperties.EPNamespace + "HLinks";
    public static readonly XName HyperlinkBase = ExtendedProperties.EPNamespace + "HyperlinkBase";
    public static readonly XName HyperlinksChanged = ExtendedProperties.EPNamespace + "HyperlinksChanged";
    public static readonly XName Lines = ExtendedProperties.EPNamespace + "Lines";
    public static readonly XName LinksUpToDate = ExtendedProperties.EPNamespace + "LinksUpToDate";
    public static readonly XName Manager = ExtendedProperties.EPNamespace + "Manager";
    public static readonly XName MMClips = ExtendedProperties.EPNamespace + "MMClips";
    public static readonly XName Notes = ExtendedProperties.EPNamespace + "Notes";
    public static readonly XName Pages = ExtendedProperties.EPNamespace + "Pages";
    public static readonly XName Paragraphs = ExtendedProperties.EPNamespace + "Paragraphs";
    public static readonly XName PresentationFormat = ExtendedProperties.EPNamespace + "PresentationFormat";
    public static readonly XName Properties = ExtendedProperties.EPNamespace + "Properties";
    public static readonly XName ScaleCrop = ExtendedProperties.EPNamespace + "ScaleCrop";
    public static readonly XName SharedDoc = ExtendedProperties.EPNamespace + "SharedDoc";
    public static readonly XName Slides = ExtendedProperties.EPNamespace + "Slides";
    public static readonly XName Template = ExtendedProperties.EPNamespace + "Template";
    public static readonly XName TitlesOfParts = ExtendedProperties.EPNamespace + "TitlesOfParts";
    public static readonly XName TotalTime = ExtendedProperties.EPNamespace + "TotalTime";
    public static readonly XName Words = ExtendedProperties.EPNamespace + "Words";

    /// <summary>
    /// These name schema complex types rather than elements; they use the same namespace but are
    /// typed as ComplexTypeReference, not XName.
    /// </summary>
    public static readonly ComplexTypeReference CT_VectorVariant = ExtendedProperties.EPNamespace + "CT_VectorVariant";
    public static readonly ComplexTypeReference CT_VectorLpstr = ExtendedProperties.EPNamespace + "CT_VectorLpstr";
    public static readonly ComplexTypeReference CT_DigSigBlob = ExtendedProperties.EPNamespace + "CT_DigSigBlob";
}
