/*
 * Memoizes effective paragraph and run formatting in two stages. The first stage stores
 * style-derived properties under an EffectiveParagraphPropertiesKey or EffectiveRunPropertiesKey
 * and computes misses with EffectiveStyleBuilder. The second stores the result of applying an
 * element's direct pPr or rPr on top, keyed by the pair of direct properties and key. Style-id
 * lookups share the first-stage dictionaries with element lookups. Entries are only ever added,
 * never removed, so results reflect _mainDocxPart's style definitions as they were when first
 * computed.
 */
using System.Collections.Generic;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
    /// <summary>
    /// Cache for efficiently retrieving the effective combinations of formatting information
    /// for a text element.
    /// </summary>
    public class EffectiveStyleDefinitionsCache
    {
        private readonly IReadOnlyMainDocxPart _mainDocxPart;
        /// <summary>
        /// Holds style-only results and is shared by element lookups and
        /// GetEffectiveParagraphPropertiesForStyle.
        /// </summary>
        private readonly Dictionary<EffectiveParagraphPropertiesKey, ParagraphProperties> _paragraphPropertiesCache;
        /// <summary>
        /// Final results keyed by (direct properties, key). The tuple's equality and hash come from
        /// ParagraphProperties' own Equals and GetHashCode together with the key's.
        /// </summary>
        private readonly Dictionary<(ParagraphProperties, EffectiveParagraphPropertiesKey), ParagraphProperties> _effectiveParagraphPropertiesCache;
        private readonly Dictionary<EffectiveRunPropertiesKey, RunProperties> _runPropertiesCache;
        private readonly Dictionary<(RunProperties, EffectiveRunPropertiesKey), RunProperties> _effectiveRunPropertiesCache;

        internal EffectiveStyleDefinitionsCache(IReadOnlyMainDocxPart mainDocxPart)
        {
            _paragraphPropertiesCache = new Dictionary<EffectiveParagraphPropertiesKey, ParagraphProperties>();
            _effectiveParagraphPropertiesCache = new Dictionary<(ParagraphProperties, EffectiveParagraphPropertiesKey), ParagraphProperties>();
            _runPropertiesCache = new Dictionary<EffectiveRunPropertiesKey, RunProperties>();
            _effectiveRunPropertiesCache = new Dictionary<(RunProperties, EffectiveRunPropertiesKey), RunProperties>();
            _mainDocxPart = mainDocxPart;
        }

        /// <summary>
        /// Gets the effective paragraph properties for the pPr represented
        /// by the given element (pPrParent)
        /// </summary>
        public ParagraphProperties GetEffectiveParagraphProperties(IReadOnlyXElement pPrParent)
        {
            // Despite its name, tableStyleId holds the whole paragraph key, not just the table
            // style.
            var tableStyleId = EffectiveParagraphPropertiesKey.CreateFromParent(pPrParent);

            if (!_paragraphPropertiesCache.TryGetValue(tableStyleId, out var results))
            {
                // Computed from this particular element but stored under the key, so any later
                // element with an equal key reuses it without recomputing.
                results = EffectiveStyleBuilder.GetEffectiveParagraphPropertiesBeforeDirect(
                    pPrParent, _mainDocxPart);

                _paragraphPropertiesCache.Add(tableStyleId, results);
            }

            // Paragraphs without a pPr have no direct formatting and get the style-only result.
            if (pPrParent.Element(XNames.W.pPr) == null) return results;

            // This line is reached only with a present w:pPr. The ! on direct below only silences
            // the nullable warning.
            var direct = ParagraphProperties.From(pPrParent.Element(XNames.W.pPr));
            var key = (direct!, tableStyleId);

            if (_effectiveParagraphPropertiesCache.TryGetValue(key, out var final))
            {
                return final;
            }

            // Layers the direct properties over the style-only result. The same direct properties
            // under a different key get a separate entry.
            final = EffectiveStyleBuilder.ApplyDirectStyling(results, direct, _mainDocxPart);

            _effectiveParagraphPropertiesCache.Add(key, final);

            return final;
        }

        /// <summary>
        /// Gets the effective run properties for the rPr represented
        /// by the given element (rPrParent)
        /// </summary>
        public RunProperties GetEffectiveRunProperties(IReadOnlyXElement rPrParent)
        {
            var direct = rPrParent.Element(XNames.W.rPr);
            var key = EffectiveRunPropertiesKey.CreateFromParent(rPrParent);

            if (!_runPropertiesCache.TryGetValue(key, out var stylesOnly))
            {
                stylesOnly = EffectiveStyleBuilder.GetEffectiveRunPropertiesBeforeDirect(
                    rPrParent, _mainDocxPart);

                _runPropertiesCache.Add(key, stylesOnly);
            }

            // Unlike the paragraph method, there is no early return when w:rPr is absent, so
            // direct may be null here. Whatever From returns is asserted non-null and still goes
            // through direct styling and the second cache.
            var directRp = RunProperties.From(direct).AssertNotNull();
            var cacheKey = (directRp, key);

            if (_effectiveRunPropertiesCache.TryGetValue(cacheKey, out var final))
            {
                return final;
            }

            final = EffectiveStyleBuilder.ApplyDirectStyling(stylesOnly, directRp, _mainDocxPart);

            _effectiveRunPropertiesCache.Add(cacheKey, final);

            return final;
        }

        /// <summary>
        /// Gets the effective paragraph properties for the given styleID
        /// </summary>
        public ParagraphProperties GetEffectiveParagraphPropertiesForStyle(string styleId)
        {
            // Only pStyleId is set, so this key equals that of a paragraph outside any table with
            // that w:pStyle and no numbering. Whichever of the two lookups runs first fills the
            // shared entry.
            var tableStyleId = new EffectiveParagraphPropertiesKey(
                inTable: false, tableStyleId: null, pStyleId: styleId, numId: null, ilvl: null);

            if (_paragraphPropertiesCache.TryGetValue(tableStyleId, out var results))
                return results;

            results = EffectiveStyleBuilder.GetEffectiveParagraphPropertiesForStyle(styleId, _mainDocxPart);
            _paragraphPropertiesCache.Add(tableStyleId, results);
            return results;
        }

        /// <summary>
        /// Gets the effective run properties for the given styleId
        /// </summary>
        public RunProperties GetEffectiveRunPropertiesForStyle(string styleId)
        {
            // Equals the key of a run with that w:rStyle and no w:p or w:tbl ancestor, so both
            // lookups share one entry.
            var key = new EffectiveRunPropertiesKey(
                inTable: false, tableStyleId: null,
                inParagraph: false, pStyleId: null,
                rStyleId: styleId);

            if (_runPropertiesCache.TryGetValue(key, out var stylesOnly))
                return stylesOnly;

            stylesOnly = EffectiveStyleBuilder.GetEffectiveRunPropertiesForStyle(styleId, _mainDocxPart);
            _runPropertiesCache.Add(key, stylesOnly);
            return stylesOnly;
        }
    }
}
