using System.Xml.Linq;
using System.Linq;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;
using RunPropertiesModel = Lornetec.Docx.Layout.Model.RunProperties;
using RunProperties = DocumentFormat.OpenXml.Wordprocessing.RunProperties;
using Lornetec.Docx.Layout.Units;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

internal static class RunPropertyResolver
{
    internal static RunPropertiesModel ResolveRunProperties(
        Run run,
        StyleResolver styleResolver,
        RunPropertiesDelta paragraphRunLayer,
        bool suppressHyperlinkStyle = false)
    {
        string? runStyleId = null;
        var directRun = new RunPropertiesDelta();
        foreach (var runProperties in run.Elements<RunProperties>())
        {
            if (runProperties.GetFirstChild<RunStyle>()?.Val?.Value is { } styleId)
            {
                runStyleId = styleId;
            }

            // Successive `<w:rPr>` blocks: the last occurrence of each
            // property wins, so overlay rather than replace.
            directRun.Overlay(RunPropertiesDelta.Read(
                runProperties,
                styleResolver.Theme,
                styleResolver.ThemeColors,
                styleResolver.OpenTypeFeatures));
        }

        return ResolveCascade(
            runStyleId,
            directRun,
            styleResolver,
            paragraphRunLayer,
            suppressHyperlinkStyle);
    }

    /// <summary>
    /// Resolves field-result run properties from the first run inside the
    /// field; without one, the paragraph-mark layer over the
    /// <c>w:docDefaults</c> run defaults, bypassing the paragraph style.
    /// </summary>
    internal static RunPropertiesModel ResolveFieldProperties(
        SimpleField simpleField,
        StyleResolver styleResolver,
        RunPropertiesDelta paragraphRunLayer)
    {
        var surroundingRun = FirstRun(simpleField);
        return surroundingRun is not null
            ? ResolveRunProperties(surroundingRun, styleResolver, paragraphRunLayer)
            : RunPropertiesDelta.Merge(
                    paragraphRunLayer,
                    new RunPropertiesDelta(),
                    styleResolver.DocumentDefaultRun,
                    StyleMergeMethod.AcrossStyleChain)
                .Build();
    }

    /// <summary>
    /// Finds the first real <c>w:r</c> inside a field element, looking through
    /// content controls, tracked-change runs, hyperlinks, bidi wrappers and
    /// custom XML. Smart tags carry no schema type in this SDK and are reached
    /// through their raw XML.
    /// </summary>
    private static Run? FirstRun(OpenXmlElement element)
    {
        foreach (var child in element.ChildElements)
        {
            switch (child)
            {
                case Run run:
                    return run;
                case SdtRun sdtRun:
                {
                    if (sdtRun.GetFirstChild<SdtContentRun>() is {} sdtContent &&
                        FirstRun(sdtContent) is {} run)
                    {
                        return run;
                    }
                    break;
                }
                // The when clause makes a wrapper with no run fall through to the next sibling
                // instead of ending the search.
                case RunTrackChangeType or DocumentFormat.OpenXml.Office2010.Word.RunTrackChangeType or Hyperlink
                    or BidirectionalOverride or BidirectionalEmbedding or CustomXmlRun
                    when FirstRun(child) is {} run:
                    return run;
                default:
                    // The smart tag's inner XML is copied into a throwaway SdtContentRun only so
                    // the same recursive search can walk its children as typed elements.
                    if (child.NamespaceUri == "http://schemas.openxmlformats.org/wordprocessingml/2006/main" && child.LocalName == "smartTag" &&
                        FirstRun(new SdtContentRun { InnerXml = child.InnerXml }) is {} smartTagRun)
                    {
                        return smartTagRun;
                    }
                    break;
            }
        }

        return null;
    }

    internal static RunPropertiesModel ResolveRunProperties(
        RunProperties? runProperties,
        StyleResolver styleResolver,
        RunPropertiesDelta paragraphRunLayer,
        bool suppressHyperlinkStyle = false)
    {
        var runStyleId = runProperties?.GetFirstChild<RunStyle>()?.Val?.Value;
        var directRun = RunPropertiesDelta.Read(
            runProperties,
            styleResolver.Theme,
            styleResolver.ThemeColors,
            styleResolver.OpenTypeFeatures);
        return ResolveCascade(
            runStyleId,
            directRun,
            styleResolver,
            paragraphRunLayer,
            suppressHyperlinkStyle);
    }

    /// <summary>
    /// Merges the character-style layer over the paragraph-level run delta
    /// and the document run defaults, then applies the direct run formatting
    /// on top.
    /// <para>
    /// <paramref name="runStyleId"/> is the direct run's <c>w:rStyle</c>. When
    /// <paramref name="suppressHyperlinkStyle"/> is set and the id names a
    /// hyperlink character style, it is dropped: the cascade then resolves
    /// exactly as if the run had no style.
    /// </para>
    /// </summary>
    internal static RunPropertiesModel ResolveCascade(
        string? runStyleId,
        RunPropertiesDelta directRun,
        StyleResolver styleResolver,
        RunPropertiesDelta paragraphRunLayer,
        bool suppressHyperlinkStyle = false)
    {
        // Dropping the id happens before style lookup, so the hyperlink style contributes nothing
        // to the result.
        if (suppressHyperlinkStyle && styleResolver.IsHyperlinkCharacterStyle(runStyleId))
        {
            runStyleId = null;
        }

        var characterStyleRun = styleResolver.ResolveCharacterStyle(runStyleId);
        // Two stages: the inner merge builds the inherited value from paragraph layer, character
        // style and document defaults; the outer merge then lays direct formatting on top with no
        // further base.
        return RunPropertiesDelta.Merge(
                RunPropertiesDelta.Merge(
                    paragraphRunLayer,
                    characterStyleRun,
                    styleResolver.DocumentDefaultRun,
                    StyleMergeMethod.AcrossStyleChain),
                directRun,
                null,
                StyleMergeMethod.DirectStyling)
            .Build();
    }

    /// <summary>
    /// Marks field-result properties hidden when the current field code hides
    /// its result; properties that are already hidden pass through unchanged.
    /// </summary>
    internal static RunPropertiesModel ResultProperties(FieldReader fieldReader, RunPropertiesModel properties)
    {
        // Already-hidden properties are returned as is, avoiding a needless copy.
        if (properties.Vanish == true || !fieldReader.CurrentResultHiddenByFieldCode())
        {
            return properties;
        }

        return properties with { Vanish = true };
    }
}
