/*
 * Computes the effective paragraph or run properties of a WordprocessingML element by combining
 * table style, numbering, paragraph style, character style and direct formatting. Each public
 * entry point first calls a "BeforeDirect" builder, which resolves up to three style layers and
 * folds them left to right with the AcrossStyleChain merge. It then merges the element's own pPr
 * or rPr with the DirectStyling merge. Each layer resolves a style id, falling back to the
 * document's default style of that kind, and walks the basedOn chain from the root style down to
 * the style itself, folding each link with WithinStyleChain. Nothing is cached between calls;
 * every lookup reads the style and numbering definitions of the passed main part, and every merge
 * receives that part's document-default properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using JetBrains.Annotations;

namespace Lornetec.Docx.Format.Styles
{
    /// <summary>
    /// Stateless helpers; every method takes the main document part explicitly, so results depend
    /// only on the element and that part's definitions.
    /// </summary>
    internal static class EffectiveStyleBuilder
    {
        /// <summary>
        /// Elements accepted as the holder of a w:pPr on the paragraph path; used only by the
        /// assertion in GetEffectiveParagraphPropertiesBeforeDirect.
        /// </summary>
        private static readonly XName[] ParagraphParentNames = [XNames.W.p, XNames.W.pPrChange];
        /// <summary>
        /// Elements accepted as the holder of a w:rPr: a run, or a paragraph's pPr, whose rPr
        /// describes the paragraph mark.
        /// </summary>
        private static readonly XName[] RunParentNames = [XNames.W.r, XNames.W.pPr];

        /// <summary>
        /// Style layers are resolved first; the element's own w:pPr is merged on top of them
        /// afterwards, so direct formatting is the last input to the result.
        /// </summary>
        [Pure]
        [NotNull]
        public static ParagraphProperties GetEffectiveParagraphProperties([NotNull] IReadOnlyXElement pPrParent, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            ParagraphProperties documentDefaultParagraphProperties = GetEffectiveParagraphPropertiesBeforeDirect(pPrParent, mainDocxPart);

            ParagraphProperties directStyles = ParagraphProperties.From(pPrParent.Element(XNames.W.pPr));
            return ApplyDirectStyling(documentDefaultParagraphProperties, directStyles, mainDocxPart);
        }

        // Internal to allow for testing more complex property paths.
        [Pure]
        [NotNull]
        internal static ParagraphProperties GetEffectiveParagraphPropertiesBeforeDirect(
            [NotNull] IReadOnlyXElement pPrParent,
            [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            // The lookups below read w:pPr children of this element, so it must be one of the two
            // paragraph holders.
            Assert.That(
                ParagraphParentNames.Contains(pPrParent.Name),
                $"Element type {pPrParent.Name} should be one of {string.Join(", ", ParagraphParentNames)}");

            StyleDefinitions docStyles = mainDocxPart.StylesPartDefinitions;

            // The three layers are built independently in this order (table, numbering, paragraph
            // style), and that order is the order in which they are folded.
            ParagraphProperties tablePP = GetFromPStyleInTable(pPrParent, mainDocxPart);
            ParagraphProperties numberingPp = GetFromPStyleNumbering(pPrParent, mainDocxPart);
            ParagraphProperties paragraphStylePp = GetFromPStyle(pPrParent, mainDocxPart);

            // Aggregate without a seed over three items computes Merge(Merge(table, numbering),
            // paragraphStyle); the array is never empty, so the seedless overload cannot fail for
            // lack of elements.
            return new[] { tablePP, numberingPp, paragraphStylePp }.Aggregate(
                (left, right) => ParagraphProperties.Merge(left, right, docStyles.DocDefaultParagraphProperties, MergeStylePropertiesMethod.AcrossStyleChain));
        }

        /// <summary>
        /// Merges direct paragraph formatting onto the style result, then adjusts numbering so an
        /// explicit list removal is not combined with a leftover level.
        /// </summary>
        [Pure]
        [NotNull]
        internal static ParagraphProperties ApplyDirectStyling(
            [NotNull] ParagraphProperties properties,
            [NotNull] ParagraphProperties directStyles,
            [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            StyleDefinitions docStyles = mainDocxPart.StylesPartDefinitions;

            // DirectStyling is a different merge mode from the one used between style layers.
            ParagraphProperties merged = ParagraphProperties.Merge(properties, directStyles, docStyles.DocDefaultParagraphProperties, MergeStylePropertiesMethod.DirectStyling);

            // remove numPr spec if:
            // 1. directStyles indicates removal (e.g. numId == 0)
            // -AND-
            // 2. directStyles still has an ilvl (i.e. !!ListParagraph on p1 causes p2 styling to be: <w:numId 0 /><w:ilvl 2 />)
            NumPr? directNumPr = directStyles.GetValueOrDefault<NumPr>();

            // Example: a direct numPr of numId "0" with ilvl "2" replaces the merged numPr with
            // numId "0" and no ilvl. A numId of "0" without an ilvl, or any other numId, leaves
            // the merged result unchanged.
            return directNumPr is { NumId: "0", ILvl: not null }
                       ? merged.With(NumPr.From(directNumPr.NumId, null))
                       : merged;
        }

        /// <summary>
        /// Get the effective run properties using the table style, paragraph style, character style and direct formatting.
        /// </summary>
        [NotNull]
        public static RunProperties GetEffectiveRunProperties([NotNull] IReadOnlyXElement rPrParent, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            // Mirrors the paragraph path: style layers first, then the element's own w:rPr merged
            // with DirectStyling.
            RunProperties documentDefaultParagraphProperties = GetEffectiveRunPropertiesBeforeDirect(rPrParent, mainDocxPart);

            RunProperties directStyles = RunProperties.From(rPrParent.Element(XNames.W.rPr));
            return ApplyDirectStyling(documentDefaultParagraphProperties, directStyles, mainDocxPart);
        }

        /// <summary>
        /// Run layers are built independently in the order table style, style of the enclosing
        /// paragraph, character style, and folded in that order.
        /// </summary>
        internal static RunProperties GetEffectiveRunPropertiesBeforeDirect(
            [NotNull] IReadOnlyXElement rPrParent,
            [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            // The w:rPr and w:rStyle lookups below read children of this element, so it must be a
            // run or a paragraph's pPr.
            Assert.That(
                RunParentNames.Contains(rPrParent.Name),
                $"Element type {rPrParent.Name} should be one of {string.Join(", ", RunParentNames)}");

            StyleDefinitions docStyles = mainDocxPart.StylesPartDefinitions;

            RunProperties fromTable = GetFromRStyleInTable(rPrParent, mainDocxPart);
            RunProperties fromParagraph = GetRunPropertiesFromPStyle(rPrParent, mainDocxPart);
            RunProperties fromRStyle = GetFromRStyle(rPrParent, mainDocxPart);

            // The seedless Aggregate folds exactly three values: Merge(Merge(fromTable,
            // fromParagraph), fromRStyle).
            return
                new[] { fromTable, fromParagraph, fromRStyle }.Aggregate((left, right) => RunProperties.Merge(left, right, docStyles.DocDefaultRunProperties, MergeStylePropertiesMethod.AcrossStyleChain));
        }

        internal static RunProperties ApplyDirectStyling(
            [NotNull] RunProperties properties,
            [NotNull] RunProperties directStyles,
            [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            StyleDefinitions docStyles = mainDocxPart.StylesPartDefinitions;

            // Unlike the paragraph overload, no numbering adjustment is needed, so this is a
            // single merge.
            return RunProperties.Merge(properties, directStyles, docStyles.DocDefaultRunProperties, MergeStylePropertiesMethod.DirectStyling);
        }

        /// <summary>
        /// This uses the styleId provided and retrieves paragraph style props recursively, no direct style is applied.
        /// </summary>
        public static ParagraphProperties GetEffectiveParagraphPropertiesForStyle([NotNull] string? styleId, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            StyleDefinitions docStyles = mainDocxPart.StylesPartDefinitions;
            IReadOnlyDictionary<string, NumberingDefinition> numberingDefinitions = mainDocxPart.NumberingDefinitions;

            // A null or unknown id falls back to the default paragraph style; if the document has
            // none either, the result is empty.
            StyleDefinition? styleDefinition = docStyles.GetValueOrDefault(styleId, docStyles.DefaultParagraphStyle);

            if (styleDefinition == null)
            {
                return ParagraphProperties.Empty;
            }

            // Returns a tuple of numPr and the styledef where it originates. This is so we filter styledefs containing their original numPr.
            return GetReverseInheritanceChain(styleDefinition, docStyles)
                   .SelectAggregate(
                       default((NumPr?, StyleDefinition)?),
                       (prev, def) =>
                       {
                           // The chain arrives root first. The running tuple carries the most
                           // complete numPr seen so far, so a derived style can fill in only one
                           // half of the numId/ilvl pair.
                           NumPr? numPr = def.ParagraphProperties?.GetValueOrDefault<NumPr>();
                           if (numPr == null)
                           {
                               // A link without numPr keeps the inherited numPr as state and is
                               // passed on unchanged.
                               return (prev?.Item1, def);
                           }
                           // Missing fields are taken from the inherited numPr. Example: the base
                           // has numId "5" and ilvl "1", and the derived style has only ilvl "3",
                           // giving "5"/"3". A style with numId "7", no ilvl and no inherited ilvl
                           // gets "0".
                           string? numId = numPr.NumId ?? prev?.Item1?.NumId;
                           string? iLvl = numPr.ILvl ?? prev?.Item1?.ILvl ?? (numPr.NumId != null ? "0" : null);
                           numPr = NumPr.From(numId, iLvl);
                           // The link's paragraph properties are rewritten with the completed
                           // numPr, so the numbering lookup and the later merge both see the full
                           // pair. For each link, the list level's paragraph properties are placed
                           // just before that link's own properties in the fold.
                           def = def.With(def.ParagraphProperties?.With(numPr) ?? ParagraphProperties.Empty);
                           return (numPr, def);
                       })
                   .WhereNotNull()
                   .Select(tuple => tuple.Value.Item2)
                   .SelectMany(def => new ParagraphProperties?[] { GetListParagraphProperties(docStyles, numberingDefinitions, def.ParagraphProperties), def.ParagraphProperties })
                   .WhereNotNull()
                   .Aggregate(ParagraphProperties.Empty, (left, right) => ParagraphProperties.Merge(left, right, docStyles.DocDefaultParagraphProperties, MergeStylePropertiesMethod.WithinStyleChain));
        }

        /// <summary>
        /// Returns the paragraph properties of the numbering level named by the numPr, or null when
        /// there is no numPr, no numId, no numbering definition for that id, or no resolvable
        /// level.
        /// </summary>
        private static ParagraphProperties? GetListParagraphProperties(StyleDefinitions docDefinitions, IReadOnlyDictionary<string, NumberingDefinition> docNumbDefinitions, ParagraphProperties? properties)
        {
            if (properties is not null && properties.TryGet<NumPr>(out NumPr? directNumPr))
            {
                if (directNumPr?.NumId != null && docNumbDefinitions.TryGetValue(directNumPr.NumId, out NumberingDefinition? numberingDefinition))
                {
                    // A missing ilvl is read as level "0" before the string is cast to
                    // StringInteger.
                    EffectiveNumberingLevel? effectiveNumberingLevel = numberingDefinition?.EffectiveNumberingLevel((StringInteger)(directNumPr.ILvl ?? "0"));
                    if (effectiveNumberingLevel is null)
                    {
                        return null;
                    }
                    return effectiveNumberingLevel.Level.ParagraphProperties;
                }
            }
            return null;
        }

        /// <summary>
        /// This uses the styleId provided, matching the run props then aggregates them in reverse order. We want the overriden most derived style
        /// to override whatever Char style's provides.
        /// </summary>
        public static RunProperties GetEffectiveRunPropertiesForStyle([NotNull] string? styleId, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            StyleDefinitions docStyles = mainDocxPart.StylesPartDefinitions;
            // A null or unknown id falls back to the default character style; with no default, the
            // result is empty.
            StyleDefinition? styleDefinition = docStyles.GetValueOrDefault(styleId, docStyles.DefaultCharacterStyle);

            if (styleDefinition == null)
            {
                return RunProperties.Empty;
            }

            // Run properties of each link, root first, are folded from an empty seed; links
            // without run properties are skipped.
            return GetReverseInheritanceChain(styleDefinition, docStyles)
                   .Select(def => def.RunProperties)
                   .WhereNotNull()
                   .Aggregate(RunProperties.Empty, (left, right) => RunProperties.Merge(left, right, docStyles.DocDefaultRunProperties, MergeStylePropertiesMethod.WithinStyleChain));
        }

        [NotNull]
        private static ParagraphProperties GetFromPStyle([NotNull] IReadOnlyXElement element, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            // Reads the pStyle of this element's own pPr; when it is absent, the null id selects
            // the default paragraph style.
            return GetEffectiveParagraphPropertiesForStyle(
                element.Element(XNames.W.pPr)?.Element(XNames.W.pStyle)?.Attribute(XNames.W.val)?.Value, mainDocxPart);
        }

        /// <summary>
        /// Builds the paragraph-property layer contributed by the style of the nearest enclosing
        /// table.
        /// </summary>
        [NotNull]
        private static ParagraphProperties GetFromPStyleInTable([NotNull] IReadOnlyXElement element, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            StyleDefinitions styleDefinitions = mainDocxPart.StylesPartDefinitions;
            // The nearest w:tbl ancestor is used, so in nested tables the innermost table's style
            // applies; outside any table the layer is empty.
            IReadOnlyXElement? tbl = element.Ancestors().FirstOrDefault(ancestor => ancestor.Name == XNames.W.tbl);

            if (tbl is null)
            {
                return ParagraphProperties.Empty;
            }

            string? tblStyleId = tbl.Element(XNames.W.tblPr)?.Element(XNames.W.tblStyle)?.Attribute(XNames.W.val)?.Value;
            // A table without a tblStyle, or with an unknown one, uses the document's default
            // table style.
            StyleDefinition? tableStyle = styleDefinitions.GetValueOrDefault(tblStyleId, styleDefinitions.DefaultTableStyle);

            if (tableStyle == null)
            {
                return ParagraphProperties.Empty;
            }

            return GetReverseInheritanceChain(tableStyle, styleDefinitions)
                .Select(def => def.ParagraphProperties)
                .WhereNotNull()
                .Aggregate(ParagraphProperties.Empty, (left, right) => ParagraphProperties.Merge(left, right, styleDefinitions.DocDefaultParagraphProperties, MergeStylePropertiesMethod.WithinStyleChain));
        }

        [NotNull]
        private static ParagraphProperties GetFromPStyleNumbering([NotNull] IReadOnlyXElement element, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            // Reads the numPr written directly on this element's pPr, not one inherited through
            // its paragraph style.
            IReadOnlyXElement? numPr = element.Element(XNames.W.pPr)?.Element(XNames.W.numPr);

            if (numPr is null)
            {
                return ParagraphProperties.Empty;
            }

            NumPr? numbPrDefn = new NumPr(numPr);
            // Both numId and ilvl must be present here. A numPr lacking ilvl contributes nothing
            // at this stage, unlike the style path, which defaults the level to "0".
            if (numbPrDefn == null || numbPrDefn.NumId == null || numbPrDefn.ILvl == null)
            {
                return ParagraphProperties.Empty;
            }

            if (mainDocxPart.NumberingDefinitions.TryGetValue(numbPrDefn.NumId, out NumberingDefinition? def))
            {
                // An ilvl that resolves to no level in the definition also yields empty
                // properties.
                return def.EffectiveNumberingLevel((StringInteger)numbPrDefn.ILvl)?.Level.ParagraphProperties ?? ParagraphProperties.Empty;
            }
            return ParagraphProperties.Empty;
        }

        /// <summary>
        /// Run-property counterpart of GetFromPStyleInTable, also resolving the innermost enclosing
        /// table's style.
        /// </summary>
        [NotNull]
        private static RunProperties GetFromRStyleInTable(IReadOnlyXElement element, IReadOnlyMainDocxPart mainDocxPart)
        {
            StyleDefinitions styleDefinitions = mainDocxPart.StylesPartDefinitions;
            // Only ancestors are searched, so an element outside a table yields an empty layer.
            IReadOnlyXElement? tbl = element.Ancestors().FirstOrDefault(ancestor => ancestor.Name == XNames.W.tbl);

            if (tbl is null)
            {
                return RunProperties.Empty;
            }

            string? tblStyleId = tbl.Element(XNames.W.tblPr)?.Element(XNames.W.tblStyle)?.Attribute(XNames.W.val)?.Value;
            StyleDefinition? tableStyle = styleDefinitions.GetValueOrDefault(tblStyleId, styleDefinitions.DefaultTableStyle);

            if (tableStyle == null)
            {
                return RunProperties.Empty;
            }

            return GetReverseInheritanceChain(tableStyle, styleDefinitions)
                .Select(def => def.RunProperties)
                .WhereNotNull()
                .Aggregate(RunProperties.Empty, (left, right) => RunProperties.Merge(left, right, styleDefinitions.DocDefaultRunProperties, MergeStylePropertiesMethod.WithinStyleChain));
        }

        [NotNull]
        private static RunProperties GetRunPropertiesFromPStyle([NotNull] IReadOnlyXElement element, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            StyleDefinitions styleDefs = mainDocxPart.StylesPartDefinitions;
            // For a run this is its containing paragraph; for a paragraph's pPr it is the
            // paragraph itself, so the paragraph mark takes the paragraph style's run properties.
            IReadOnlyXElement? closestParagraph = element.Ancestors().FirstOrDefault(ancestor => ancestor.Name == XNames.W.p);
            if (closestParagraph is null)
            {
                return RunProperties.Empty;
            }

            string? pStyleId = closestParagraph.Element(XNames.W.pPr)?.Element(XNames.W.pStyle)?.Attribute(XNames.W.val)?.Value;
            // A paragraph without pStyle, or with an unknown one, uses the default paragraph
            // style's run properties.
            StyleDefinition? pStyle = styleDefs.GetValueOrDefault(pStyleId, styleDefs.DefaultParagraphStyle);

            if (pStyle == null)
            {
                return RunProperties.Empty;
            }

            return GetReverseInheritanceChain(pStyle, styleDefs)
                .Select(def => def.RunProperties)
                .WhereNotNull()
                .Aggregate(RunProperties.Empty, (left, right) => RunProperties.Merge(left, right, styleDefs.DocDefaultRunProperties, MergeStylePropertiesMethod.WithinStyleChain));
        }

        [NotNull]
        private static RunProperties GetFromRStyle([NotNull] IReadOnlyXElement element, [NotNull] IReadOnlyMainDocxPart mainDocxPart)
        {
            StyleDefinitions styleDefs = mainDocxPart.StylesPartDefinitions;
            // For a pPr holder this reads the paragraph mark's rPr, so a character style on the
            // mark applies to the mark.
            string? rStyleId = element.Element(XNames.W.rPr)?.Element(XNames.W.rStyle)?.Attribute(XNames.W.val)?.Value;
            StyleDefinition? rStyle = styleDefs.GetValueOrDefault(rStyleId, styleDefs.DefaultCharacterStyle);

            if (rStyle == null)
            {
                return RunProperties.Empty;
            }

            return GetReverseInheritanceChain(rStyle, styleDefs)
                .Select(def => def.RunProperties)
                .WhereNotNull()
                .Aggregate(RunProperties.Empty, (left, right) => RunProperties.Merge(left, right, styleDefs.DocDefaultRunProperties, MergeStylePropertiesMethod.WithinStyleChain));
        }

        /// <summary>
        /// Returns a list of all parents of style, including itself, in reverse of their order.
        /// </summary>
        [Pure]
        [NotNull]
        [MustUseReturnValue]
        private static IEnumerable<StyleDefinition> GetReverseInheritanceChain([NotNull] StyleDefinition definition, [NotNull] StyleDefinitions styleDefinitions)
        {
            // Reverse buffers the whole walk, which yields self first, so callers receive the root
            // ancestor first and the given style last.
            return BuildReverseInheritanceChain(definition, styleDefinitions).Reverse();
        }

        private static IEnumerable<StyleDefinition> BuildReverseInheritanceChain(StyleDefinition definition, StyleDefinitions styleDefinitions)
        {
            // Two guards stop the walk: one on definition identity and one on basedOn id. With a
            // cyclic basedOn each style is yielded once, and a basedOn naming an unknown id ends
            // the chain at the last style found.
            var visitedDefinitions = new HashSet<StyleDefinition>(ReferenceEqualityComparer.Instance);
            var visitedIds = new HashSet<string>(StringComparer.Ordinal);

            while (true)
            {
                if (!visitedDefinitions.Add(definition))
                {
                    yield break;
                }

                // The style itself is yielded before its parents, which is why
                // GetReverseInheritanceChain reverses the sequence.
                yield return definition;

                if (!definition.TryGet(out BasedOn? basedOn))
                {
                    yield break;
                }

                // A basedOn element is expected to carry w:val; its id is recorded before the
                // lookup, so a repeated id ends the walk even if the lookup would succeed.
                string basedOnId = basedOn.Attribute(XNames.W.val).AssertNotNull().Value;
                if (!visitedIds.Add(basedOnId) || !styleDefinitions.TryGetDefinition(basedOnId, out StyleDefinition? basedOnDefinition))
                {
                    yield break;
                }

                definition = basedOnDefinition;
            }
        }
    }
}
