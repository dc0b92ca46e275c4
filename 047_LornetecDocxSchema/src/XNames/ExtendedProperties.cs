/*
 * Gathers the qualified names of the Office Open XML extended-properties part as static fields.
 * Each name joins one shared namespace to a local name. Three complex type references are built
 * the same way. Callers read these fields instead of rebuilding names, so every lookup compares
 * against the same values. Nothing here changes after the one-time static initialization.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

public static class EP
{
    /// <summary>
    /// Must stay above every other field: static field initializers run in textual order, so any
    /// field placed before this one would be built before the namespace is set.
    /// </summary>
    private static readonly XNamespace EPNamespace =
        "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";

    /// <summary>
    /// Local names keep the schema's exact casing, such as AppVersion or HLinks, because XML names
    /// are case-sensitive and a changed letter would stop matching the part's elements.
    /// </summary>
    public static readonly XName Application = EP.EPNamespace + "Application";
    public static readonly XName AppVersion = EP.EPNamespace + "AppVersion";
    public static readonly XName Characters = EP.EPNamespace + "Characters";
    public static readonly XName CharactersWithSpaces = EP.EPNamespace + "CharactersWithSpaces";
    public static readonly XName Company = EP.EPNamespace + "Company";
    public static readonly XName DocSecurity = EP.EPNamespace + "DocSecurity";
    public static readonly XName HeadingPairs = EP.EPNamespace + "HeadingPairs";
    public static readonly XName HiddenSlides = EP.EPNamespace + "HiddenSlides";
    public static readonly XName HLinks = EP.EPNamespace + "HLinks";
    public static readonly XName HyperlinkBase = EP.EPNamespace + "HyperlinkBase";
    public static readonly XName HyperlinksChanged = EP.EPNamespace + "HyperlinksChanged";
    public static readonly XName Lines = EP.EPNamespace + "Lines";
    public static readonly XName LinksUpToDate = EP.EPNamespace + "LinksUpToDate";
    public static readonly XName Manager = EP.EPNamespace + "Manager";
    public static readonly XName MMClips = EP.EPNamespace + "MMClips";
    public static readonly XName Notes = EP.EPNamespace + "Notes";
    public static readonly XName Pages = EP.EPNamespace + "Pages";
    public static readonly XName Paragraphs = EP.EPNamespace + "Paragraphs";
    public static readonly XName PresentationFormat = EP.EPNamespace + "PresentationFormat";
    public static readonly XName Properties = EP.EPNamespace + "Properties";
    public static readonly XName ScaleCrop = EP.EPNamespace + "ScaleCrop";
    public static readonly XName SharedDoc = EP.EPNamespace + "SharedDoc";
    public static readonly XName Slides = EP.EPNamespace + "Slides";
    public static readonly XName Template = EP.EPNamespace + "Template";
    public static readonly XName TitlesOfParts = EP.EPNamespace + "TitlesOfParts";
    public static readonly XName TotalTime = EP.EPNamespace + "TotalTime";
    public static readonly XName Words = EP.EPNamespace + "Words";

    /// <summary>
    /// These use the same namespace but are typed as ComplexTypeReference, so they name schema
    /// complex types rather than elements and are kept apart from the XName fields above.
    /// </summary>
    public static readonly ComplexTypeReference CT_VectorVariant = EP.EPNamespace + "CT_VectorVariant";
    public static readonly ComplexTypeReference CT_VectorLpstr = EP.EPNamespace + "CT_VectorLpstr";
    public static readonly ComplexTypeReference CT_DigSigBlob = EP.EPNamespace + "CT_DigSigBlob";
}
