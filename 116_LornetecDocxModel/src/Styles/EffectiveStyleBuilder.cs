/*
 * Computes the effective paragraph and run properties of document content by layering style
 * inheritance chains. Each layer (table style, paragraph style, character style or numbering
 * level) walks a style's ancestor chain and folds each definition's properties in with a
 * WithinStyleChain merge. The layers are then folded together with an AcrossStyleChain merge. A
 * final DirectStyling merge applies the properties set directly on the element. Entry points
 * taking a DocxModel pull the styles and numbering parts from its main document part and then
 * delegate to the overloads that take the parts. The class keeps no state, so every call
 * recomputes its result from the parts it is given.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Styles;

public static class EffectiveStyleBuilder
{
    //
    // === PARAGRAPH ===
    //

    public static ParagraphProperties GetEffectiveParagraphProperties(Paragraph paragraph, DocxModel document)
    {
        var styles = document.MainDocumentPart.StylesPart;
        var numbering = document.MainDocumentPart.NumberingPart;

        // Covers the table, paragraph-style and numbering layers; the paragraph's own direct
        // properties are merged separately afterwards so that they come last.
        var propertiesBeforeDirectStyling = GetEffectiveParagraphPropertiesBeforeDirectStyling(paragraph, styles, numbering);
        var directStyles = paragraph.Style.Properties;

        return ApplyDirectStyling(propertiesBeforeDirectStyling, directStyles, styles);
    }

    public static ParagraphProperties GetEffectiveParagraphPropertiesBeforeDirectStyling(
        Paragraph paragraph, StylesPart? stylesPart, NumberingPart? numberingPart)
    {
        // For setting of effective paragraph properties, the precedence is:
        //
        // - docDefaults
        // - latent styles
        // - table style
        // - base style
        // - *any* number of parent styles
        // - direct style (this doesn't happen here)
        // - direct paragraph property settings (this doesn't happen here)
        //
        // ref: https://c-rex.net/projects/samples/ooxml/e1/Part4/OOXML_P4_DOCX_Style_topic_ID0ED3VW.html

        var paragraphPropertyLayers = new[]
        {
            GetTableEffectiveParagraphPropertiesIfRelevant(paragraph, stylesPart),
            GetEffectiveParagraphPropertiesForCurrentParagraphStyle(paragraph, stylesPart, numberingPart),
            GetEffectiveNumberingParagraphPropertiesIfRelevant(paragraph, stylesPart, numberingPart)
        };

        // Only the order of the layers above is fixed here; how a later layer combines with an
        // earlier one is decided by the merge delegate.
        Merge<ParagraphProperties> merge = ParagraphProperties.GetMergeDelegate(MergeMethod.AcrossStyleChain, stylesPart!);

        // Aggregate has no seed, so the table layer starts the fold and the paragraph-style layer
        // and then the numbering layer are each passed as the second argument, the same position
        // direct styles take in ApplyDirectStyling.
        return paragraphPropertyLayers.Aggregate(merge.Invoke);
    }



    public static ParagraphProperties ApplyDirectStyling(ParagraphProperties properties, ParagraphProperties directStyles, StylesPart? stylesPart)
    {
        // Apply direct styling to the passed-in properties

        var merge = ParagraphProperties.GetMergeDelegate(MergeMethod.DirectStyling, stylesPart!);
        // Direct properties are the second argument, so they are folded in over everything
        // resolved from styles and numbering.
        var mergedProperties = merge(properties, directStyles);

        // A direct NumId of 0 together with an ILvl: keep the NumId of 0 but drop the ILvl.

        var numPr = directStyles.GetValueOrDefault<NumPr>();

        // Only the direct NumPr is tested, not the merged one. For example, a direct NumPr of
        // NumId "0" with ILvl 2 yields a merged result whose NumPr is replaced by NumId "0" with
        // no level. A direct NumId "0" without ILvl falls through and returns the merge unchanged.
        if (numPr is { NumId.Id: "0", ILvl: not null })
        {
            return mergedProperties.With(new NumPr(numPr.NumId, null));
        }

        return mergedProperties;
    }



    public static ParagraphProperties GetEffectiveParagraphPropertiesForStyle(
        string styleId, StylesPart? stylesPart, NumberingPart? numberingPart)
    {
        // Get the style for this style ID. Return right away if it is missing.
        var effectiveStyle = stylesPart.GetValueOrDefault(styleId, stylesPart.DefaultParagraphStyle);

        if (effectiveStyle is null)
        {
            return ParagraphProperties.Empty;
        }

        Merge<ParagraphProperties> merge = ParagraphProperties.GetMergeDelegate(MergeMethod.WithinStyleChain, stylesPart!);

        // The chain is reversed so that folding runs from the farthest ancestor to the requested
        // style, letting each style's properties merge over those of its bases.
        return effectiveStyle
            .AncestorsAndSelf(stylesPart).Reverse()
            .SelectAggregate<StyleDefinition, (NumPr? numPr, StyleDefinition style)?>(
                null,
                (prev, style) =>
                {
                    // the tuples carry the effective NumPr down the style chain, so that a child
                    // style inherits the NumId and ILvl of its ancestors

                    NumPr? propNumPr = style.ParagraphStyle.Properties.GetValueOrDefault<NumPr>();

                    if (propNumPr is null)
                    {
                        // A style without its own NumPr is emitted unchanged, but the NumPr
                        // inherited so far is carried forward to its descendants.
                        return (prev?.numPr, style);
                    }

                    // if there's no NumId, we go with the previous value but we might also
                    // have to set the ILvl if not explicitly defined
                    NumId? effectiveNumId = propNumPr.NumId ?? prev?.numPr?.NumId;
                    // Missing parts are filled from the ancestors first. For example, a parent
                    // with (NumId 5, ILvl 1) and a child with (none, none) gives (5, 1). A child
                    // with (7, none) under that parent gives (7, 1), because the inherited level
                    // wins over the default. Only when no ancestor has a level does a style with
                    // its own NumId get ILvl 0.
                    int? effectiveILvl = propNumPr.ILvl ?? prev?.numPr?.ILvl ?? (propNumPr.NumId is not null ? 0 : null);

                    propNumPr = new NumPr(effectiveNumId, effectiveILvl);

                    // The style record is rebuilt with the resolved NumPr so that the numbering
                    // lookup below sees the inherited NumId and ILvl rather than the partial
                    // values written in the style.
                    style = style with
                    {
                        ParagraphStyle = style.ParagraphStyle.WithProperty(propNumPr)
                    };

                    return (numPr: propNumPr, style);
                })
                .WhereNotNull()
                .Select(tuple => tuple!.Value.style)
                .SelectMany(style =>
                    new[]
                    {
                        numberingPart.GetEffectiveParagraphPropertiesIfRelevant(stylesPart, style.ParagraphStyle.Properties),
                        style.ParagraphStyle.Properties
                    })
                .WhereNotNull()
                .Aggregate(ParagraphProperties.Empty, merge.Invoke);
    }



    //
    // === RUN ===
    //

    public static RunProperties GetEffectiveRunProperties(IStyledRunContent runContent, DocxModel document)
    {
        var styles = document.MainDocumentPart.StylesPart;

        // Covers the table, paragraph-style and character-style layers; the run's direct
        // properties are merged last by ApplyDirectStyling.
        var effectivePropertiesBeforeDirectStyling = GetEffectiveRunPropertiesBeforeDirectStyling(runContent, styles);
        var directStyles = runContent.Style.Properties;

        return ApplyDirectStyling(effectivePropertiesBeforeDirectStyling, directStyles, styles);
    }

    /// <summary>
    /// A paragraph marker has no character-style layer, so this uses the two-layer overload and
    /// takes its direct properties from the marker style rather than the paragraph style.
    /// </summary>
    public static RunProperties GetEffectiveRunPropertiesForParagraphMarker(Paragraph paragraph, DocxModel document)
    {
        var statelessPartPart = document.MainDocumentPart.StylesPart;

        var effectivePropertiesBeforeDirectStyling = GetEffectiveRunPropertiesBeforeDirectStyling(paragraph, statelessPartPart);
        var directStyles = paragraph.ParagraphMarkerStyle.Properties;

        return ApplyDirectStyling(effectivePropertiesBeforeDirectStyling, directStyles, statelessPartPart);
    }

    public static RunProperties GetEffectiveRunPropertiesBeforeDirectStyling(
        IStyledRunContent runContent, StylesPart stylesPart)
    {
        // The run must sit inside a paragraph, because First throws on an empty sequence; the
        // first Paragraph ancestor supplies the table and paragraph-style layers.
        Paragraph paragraph = runContent.Ancestors<Paragraph>().First();

        // Layer order is table style, then the paragraph style's run properties, then the
        // character style, each later layer being folded in over the earlier result.
        var runLayers = new[]
        {
            GetTableEffectiveRunPropertiesIfRelevant(paragraph, stylesPart),
            GetParagraphEffectiveRunPropertiesIfRelevant(paragraph, stylesPart),
            GetRunEffectiveRunpropertiesIfRelevant(runContent, stylesPart)
        };

        Merge<RunProperties> merge = RunProperties.GetMergeDelegate(MergeMethod.AcrossStyleChain, stylesPart);

        return runLayers.Aggregate(merge.Invoke);
    }

    /// <summary>
    /// This overload serves paragraph markers and omits the character-style layer.
    /// </summary>
    public static RunProperties GetEffectiveRunPropertiesBeforeDirectStyling(Paragraph paragraph, StylesPart stylesPart)
    {
        var runLayers = new[]
        {
            GetTableEffectiveRunPropertiesIfRelevant(paragraph, stylesPart),
            GetParagraphEffectiveRunPropertiesIfRelevant(paragraph, stylesPart),
        };

        Merge<RunProperties> merge = RunProperties.GetMergeDelegate(MergeMethod.AcrossStyleChain, stylesPart);

        return runLayers.Aggregate(merge.Invoke);
    }

    public static RunProperties ApplyDirectStyling(RunProperties properties, RunProperties directStyles, StylesPart? stylesPart)
    {
        // Unlike the paragraph overload, no adjustment follows the merge; the result of the
        // DirectStyling merge is returned as is.
        return RunProperties.GetMergeDelegate(MergeMethod.DirectStyling, stylesPart!)(properties, directStyles);
    }

    public static RunProperties GetEffectiveRunPropertiesForStyle(string styleId, StylesPart stylesPart)
    {
        // Get the style for this style ID. Return right away if it is missing.
        StyleDefinition? effectiveStyle = stylesPart.GetValueOrDefault(styleId, stylesPart.DefaultCharacterStyle);

        if (effectiveStyle is null)
        {
            return RunProperties.Empty;
        }

        Merge<RunProperties> merge = RunProperties.GetMergeDelegate(MergeMethod.WithinStyleChain, stylesPart);

        // Only run properties are read from each definition in the chain, folded from the farthest
        // ancestor to the style itself.
        return effectiveStyle.AncestorsAndSelf(stylesPart).Reverse()
            .Select(def => def.RunStyle.Properties).WhereNotNull()
            .Aggregate(RunProperties.Empty, merge.Invoke);
    }



    //
    // === PARAGRAPH AND RUN PRIVATE ===
    //

    private static ParagraphProperties GetEffectiveParagraphPropertiesForCurrentParagraphStyle(
        Paragraph paragraph, StylesPart? stylesPart, NumberingPart? numberingPart)
    {
        // The style ID comes from the paragraph's direct PStyle; the lookup handles the fallback.
        return GetEffectiveParagraphPropertiesForStyle(paragraph.Style.Properties.PStyle, stylesPart, numberingPart);
    }



    private static ParagraphProperties GetTableEffectiveParagraphPropertiesIfRelevant(
        Paragraph paragraph, StylesPart? stylesPart)
    {
        // Only the first Table ancestor is consulted, so a paragraph in a nested table takes its
        // table layer from that one table's style chain.
        Table? table = paragraph.Ancestors<Table>().FirstOrDefault();

        if (table is null)
        {
            return ParagraphProperties.Empty;
        }

        string? tableStyleId = table.Style.Properties.TblStyle;
        // A table without a TblStyle falls back to the default table style passed here.
        StyleDefinition? effectiveTableStyle = stylesPart.GetValueOrDefault(tableStyleId, stylesPart.DefaultTableStyle);

        if (effectiveTableStyle is null)
        {
            return ParagraphProperties.Empty;
        }

        Merge<ParagraphProperties> merge = ParagraphProperties.GetMergeDelegate(MergeMethod.WithinStyleChain, stylesPart!);

        // Reads only the paragraph properties of each style in the table style's chain.
        return effectiveTableStyle
            .AncestorsAndSelf(stylesPart).Reverse()
            .Select(def => def.ParagraphStyle.Properties).WhereNotNull()
            .Aggregate(ParagraphProperties.Empty, merge.Invoke);
    }

    private static ParagraphProperties GetEffectiveNumberingParagraphPropertiesIfRelevant(
        Paragraph paragraph, StylesPart? stylesPart, NumberingPart? numberingPart)
    {
        // Only the paragraph's own direct NumPr is read here; numbering inherited through styles
        // is resolved in GetEffectiveParagraphPropertiesForStyle.
        bool hasNumberingProperties = paragraph.Style.Properties.TryGet(out NumPr? numPr);

        if (!hasNumberingProperties || numPr!.NumId is null || numberingPart is null)
        {
            return ParagraphProperties.Empty;
        }

        if (!numberingPart.NumberingDefinitions.TryGetValue(numPr.NumId, out NumberingDefinition? numberingDefinition))
        {
            return ParagraphProperties.Empty;
        }

        // A NumPr with a NumId but no ILvl is resolved at level 0.
        NumberingLevel numberingLevel = numberingDefinition.GetEffectiveNumberingLevel(numPr.ILvl ?? 0, numberingPart, stylesPart)
            .Level;

        // A numbering level without paragraph properties contributes an empty layer rather than
        // null, so the merge in the caller always receives a value.
        return numberingLevel.ParagraphProperties ?? ParagraphProperties.Empty;
    }

    /// <summary>
    /// This mirrors the table paragraph layer but reads run properties. A null paragraph yields a
    /// null table through the null-conditional and returns Empty.
    /// </summary>
    private static RunProperties GetTableEffectiveRunPropertiesIfRelevant(Paragraph? paragraph, StylesPart? stylesPart)
    {
        Table? table = paragraph?.Ancestors<Table>().FirstOrDefault();

        if (table is null)
        {
            return RunProperties.Empty;
        }

        string? tableStyleId = table.Style.Properties.TblStyle;
        StyleDefinition? effectiveTableStyle = stylesPart.GetValueOrDefault(tableStyleId, stylesPart.DefaultTableStyle);

        if (effectiveTableStyle is null)
        {
            return RunProperties.Empty;
        }

        Merge<RunProperties> merge = RunProperties.GetMergeDelegate(MergeMethod.WithinStyleChain, stylesPart!);

        return effectiveTableStyle
            .AncestorsAndSelf(stylesPart).Reverse()
            .Select(def => def.RunStyle.Properties).WhereNotNull()
            .Aggregate(RunProperties.Empty, merge.Invoke);
    }

    private static RunProperties GetParagraphEffectiveRunPropertiesIfRelevant(Paragraph? paragraph, StylesPart? stylesPart)
    {
        if (paragraph is null)
        {
            return RunProperties.Empty;
        }

        string? paragraphId = paragraph.Style.Properties.PStyle;
        // The paragraph style's chain supplies run properties here, falling back to the default
        // paragraph style.
        StyleDefinition? paragraphStyle = stylesPart.GetValueOrDefault(paragraphId, stylesPart.DefaultParagraphStyle);

        if (paragraphStyle is null)
        {
            return RunProperties.Empty;
        }

        Merge<RunProperties> merge = RunProperties.GetMergeDelegate(MergeMethod.WithinStyleChain, stylesPart!);

        return paragraphStyle
            .AncestorsAndSelf(stylesPart).Reverse()
            .Select(def => def.RunStyle.Properties).WhereNotNull()
            .Aggregate(RunProperties.Empty, merge.Invoke);
    }

    private static RunProperties GetRunEffectiveRunpropertiesIfRelevant(IStyledRunContent runContent, StylesPart? stylesPart)
    {
        string? runStyleId = runContent.Style.Properties.RStyle;
        // A run without RStyle falls back to the default character style passed here.
        StyleDefinition? runStyle = stylesPart.GetValueOrDefault(runStyleId, stylesPart.DefaultCharacterStyle);

        if (runStyle is null)
        {
            return RunProperties.Empty;
        }

        Merge<RunProperties> merge = RunProperties.GetMergeDelegate(MergeMethod.WithinStyleChain, stylesPart!);

        return runStyle
            .AncestorsAndSelf(stylesPart).Reverse()
            .Select(def => def.RunStyle.Properties).WhereNotNull()
            .Aggregate(RunProperties.Empty, merge.Invoke);
    }



    //
    // === EXTENSION METHODS ===
    //

    private static ParagraphProperties? GetEffectiveParagraphPropertiesIfRelevant(this NumberingPart? numberingPart, StylesPart? stylesPart, ParagraphProperties? properties)
    {
        // The comparison with true also covers null properties, because the null-conditional then
        // yields null rather than false. Null is returned instead of Empty so that WhereNotNull in
        // the style-chain query drops styles that have no numbering.
        if (properties?.TryGet(out NumPr? numPr) != true || numPr?.NumId is null || numberingPart is null)
        {
            return null;
        }

        if (!numberingPart.NumberingDefinitions.TryGetValue(numPr.NumId!, out NumberingDefinition? numberingDefinition))
        {
            return null;
        }

        // A missing ILvl is treated as level 0. The level's ParagraphProperties may itself be
        // null, and then it is filtered out the same way.
        return numberingDefinition
            .GetEffectiveNumberingLevel(numPr.ILvl ?? 0, numberingPart, stylesPart)
            .Level.ParagraphProperties;
    }
}
