/*
 * Shows list numbering changes in a redline document by comparing each paragraph's previous and
 * current numbering strings. A deleted number becomes literal deletion-styled text and the
 * paragraph's live numbering is switched off. An inserted number is recolored by pointing the
 * paragraph at a restyled copy of its numbering definition. A changed number gets both treatments:
 * old text in front, new number recolored. Copies are made once per original NumId, added to the
 * document's numbering part and recorded in a two-way map, which ClearNumberingReplacements reads
 * afterwards, so it belongs after the formatting calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Redline;
using Lornetec.Utilities.NetStandard.Extensions;
using RedlineStyleMapping;

namespace NumberingRedline
{
    /// <summary>
    /// Holds per-document state (id manager, copy cache, NumId map) that builds up across calls, so
    /// one instance serves a single DocxModel.
    /// </summary>
    internal sealed class ParagraphNumberingFormatter
    {
        private readonly DocxModel _docx;
        private readonly RedlineSettings _redlineSettings;
        private readonly NumberingPart _numberingPart;
        private readonly StylesPart _stylesPart;
        private readonly EffectiveStyleCache _styleCache;
        private readonly StringIdManager _numberingIdManager = new("");

        /// <summary>
        /// Filled in both directions by WriteInsertedNumberingColor, original to copy and copy to
        /// original, so either id found on a paragraph leads to its partner.
        /// </summary>
        private readonly Dictionary<NumId, NumId> _numIdMap = [];
        /// <summary>
        /// Keyed only by the original NumId, so every inserted paragraph of the same original list
        /// is pointed at the same copy rather than a fresh one each time.
        /// </summary>
        private readonly Dictionary<NumId, NumberingDefinition> _numberingDefinitionCache = [];

        public ParagraphNumberingFormatter(RedlineSettings redlineSettings, DocxModel docx)
        {
            _redlineSettings = redlineSettings;
            _docx = docx;

            _numberingPart = docx.MainDocumentPart.NumberingPart;
            _stylesPart = docx.MainDocumentPart.StylesPart;
            _styleCache = docx.MainDocumentPart.EffectiveStyleCache;

            // Seeds the id manager with the existing definition ids so GetNextId in
            // GetModifiedNumberingDefinition can issue ids for the new copies.
            _numberingIdManager.AddRange(_numberingPart.NumberingDefinitions.Keys.Select(numId => numId.ToString()));
        }

        public void FormatParagraphNumbering(Paragraph paragraph)
        {
            // Paragraphs following one whose paragraph mark has SpecVanish set true are left
            // untouched.
            if (ParagraphStartsANewList(paragraph))
            {
                return;
            }

            switch (DetermineNumberingType(paragraph))
            {
                case NumberingType.None:
                    break;
                case NumberingType.Deleted:
                    FormatDeletedNumberingAsText(paragraph);
                    break;
                case NumberingType.Inserted:
                    WriteInsertedNumberingColor(paragraph);
                    break;
                // The old value is inserted as deletion-styled text first; the live numbering then
                // stays on and is recolored as inserted.
                case NumberingType.Changed:
                    InsertPreviousNumberingValueAsText(paragraph);
                    WriteInsertedNumberingColor(paragraph);
                    break;
            }
        }

        /// <summary>
        /// Returns whether a paragraph is the first paragraph of a list by checking if the previous
        /// paragraph has a hidden paragraph mark. Word identifies multiple list elements as belonging to
        /// the same list by checking if they have the same number ID.
        /// </summary>
        private static bool ParagraphStartsANewList(Paragraph paragraph)
        {
            // Looks only at the immediately preceding element, and only when it is a Paragraph
            // whose mark style holds SpecVanish with value true.
            return paragraph.PreviousElement is Paragraph previous
            && previous.ParagraphMarkerStyle.Properties.TryGet<SpecVanish>(out var specVanish)
            && specVanish.Value;
        }

        /// <summary>
        /// Replaces a removed list number with its old text, styled as a deletion, and then turns
        /// live numbering off for the paragraph.
        /// </summary>
        private void FormatDeletedNumberingAsText(Paragraph paragraph)
        {
            // With no old text to show, only numId 0 is set, which in WordprocessingML means no
            // numbering.
            if (paragraph.PreviousNumberingValue.IsNullOrEmpty())
            {
                paragraph.Style = paragraph.Style.WithProperty(new NumPr(new NumId("0"), null));
                return;
            }

            var effectiveParagraphProperties = _styleCache.GetEffectiveParagraphProperties(paragraph);

            // The revision's previous NumPr wins because it describes the numbering the deleted
            // value came from; the effective properties are the fallback.
            var numPr = paragraph.Style.Revision?.PreviousProperties.GetValueOrDefault<NumPr>() ?? effectiveParagraphProperties.GetValueOrDefault<NumPr>();

            if (numPr is null)
            {
                InsertPreviousNumberingValueAsTextWithoutStyling(paragraph);
                return;
            }

            // A NumPr with a null NumId or ILvl throws instead of being skipped.
            var (numId, iLvl) = (numPr.NumId, numPr.ILvl) switch
            {
                (not null, { } x) => (numPr.NumId, x),
                _ => throw new RedlineGenerationException("Expected numPr with non null id and ilvl")
            };

            // An unknown NumId leaves the paragraph as it is, with no text inserted and numbering
            // not switched off.
            if (_numberingPart.NumberingDefinitions.TryGetValue(numId, out var numberingDefinition) is false)
            {
                return;
            }

            var effectiveLevel = numberingDefinition
                .GetEffectiveNumberingLevel(iLvl, _numberingPart, _stylesPart)
                .Level;

            var runProperties = effectiveLevel.RunProperties
                .WithProperties(RedlineStyleExtensions.StyleProperties(_redlineSettings.TextDeletion));

            var numbering = new RedlineNumbering(paragraph.PreviousNumberingValue.AssertNotNull())
            {
                Style = new Style<RunProperties>
                {
                    Properties = runProperties
                }
            };

            var font = numbering.Style.Properties.GetValueOrDefault<RFonts>();

            // Drops the whole RFonts property, not just the Symbol entry, when either the Ascii or
            // HAnsi font is Symbol.
            if (font is { Ascii: "Symbol" } or { HAnsi: "Symbol" })
            {
                numbering.Style = numbering.Style.WithoutProperty<RFonts>();
            }

            // Recreates the separator Word would draw after the number: Tab gives "\t", Space
            // gives " ", Nothing gives no separator; any other suffix throws.
            IStyledRunContent? tab = effectiveLevel.Suffix switch
            {
                NumberingLevelSuffix.Tab => new Text("\t"),
                NumberingLevelSuffix.Space => new Text(" "),
                NumberingLevelSuffix.Nothing => null,
                _ => throw new InvalidOperationException()
            };

            var numberingPr = new NumPr(new NumId("0"), null);

            paragraph.AddFirst([numbering, tab]);
            // Effective properties are written onto the paragraph first, then the numId 0 NumPr is
            // applied last so it replaces the NumPr copied in with them.
            paragraph.Style = paragraph.Style
                .WithProperties(effectiveParagraphProperties)
                .WithProperty(numberingPr);
        }

        /// <summary>
        /// Same lookup and styling as FormatDeletedNumberingAsText, but adds no separator and
        /// leaves the paragraph style and its numbering alone.
        /// </summary>
        private void InsertPreviousNumberingValueAsText(Paragraph paragraph)
        {
            if (paragraph.PreviousNumberingValue.IsNullOrEmpty())
            {
                return;
            }

            var numPr = paragraph.Style.Revision?.PreviousProperties.GetValueOrDefault<NumPr>()
                        ?? _styleCache.GetEffectiveParagraphProperties(paragraph).GetValueOrDefault<NumPr>();

            if (numPr is null)
            {
                InsertPreviousNumberingValueAsTextWithoutStyling(paragraph);
                return;
            }

            var (numId, iLvl) = (numPr.NumId, numPr.ILvl) switch
            {
                (not null, { } x) => (numPr.NumId, x),
                _ => throw new RedlineGenerationException("Expected numPr with non null id and ilvl")
            };

            if (_numberingPart.NumberingDefinitions.TryGetValue(numId, out var numberingDefinition) is false)
            {
                return;
            }

            var runProperties = numberingDefinition
                .GetEffectiveNumberingLevel(iLvl, _numberingPart, _stylesPart)
                .Level.RunProperties
                .WithProperties(RedlineStyleExtensions.StyleProperties(_redlineSettings.TextDeletion));

            var numbering = new RedlineNumbering(paragraph.PreviousNumberingValue.AssertNotNull())
            {
                Style = new Style<RunProperties>
                {
                    Properties = runProperties
                }
            };

            var font = numbering.Style.Properties.GetValueOrDefault<RFonts>();
            if (font is { Ascii: "Symbol" } or { HAnsi: "Symbol" })
            {
                numbering.Style = numbering.Style.WithoutProperty<RFonts>();
            }

            paragraph.AddFirst(numbering);
        }

        /// <summary>
        /// Used when no NumPr can be found, so the old number borrows the run properties of the
        /// first styled run content, or RunProperties.Empty when there is none, plus deletion
        /// styling. Callers have already checked that the previous value is not null or empty.
        /// </summary>
        private void InsertPreviousNumberingValueAsTextWithoutStyling(Paragraph paragraph)
        {
            var numbering = new RedlineNumbering(paragraph.PreviousNumberingValue.AssertNotNull());
            var runProperties = paragraph.Content.OfType<IStyledRunContent>().FirstOrDefault()?.Style.Properties
                ?? RunProperties.Empty;
            runProperties = runProperties.WithProperties(RedlineStyleExtensions.StyleProperties(_redlineSettings.TextDeletion));

            numbering.Style = new Style<RunProperties>
            {
                Properties = runProperties,
            };
            paragraph.AddFirst(numbering);
        }

        /// <summary>
        /// Reads only the effective properties, not the revision's previous ones, since the current
        /// numbering is what gets recolored.
        /// </summary>
        private void WriteInsertedNumberingColor(Paragraph paragraph)
        {
            var paragraphProperties = _styleCache.GetEffectiveParagraphProperties(paragraph);
            var numPr = paragraphProperties.GetValueOrDefault<NumPr>();
            // Both NumId and ILvl must be present; otherwise it throws.
            if (numPr is not { NumId: not null, ILvl: not null })
            {
                throw new RedlineGenerationException("Expected numPr with non null id and ilvl");
            }

            if (_numberingPart.NumberingDefinitions.TryGetValue(numPr.NumId, out var originalDefinition) is false)
            {
                return;
            }

            var modifiedDefinition = GetModifiedNumberingDefinition(originalDefinition, _redlineSettings.TextInsertion);
            _numIdMap[originalDefinition.NumId] = modifiedDefinition.NumId;
            _numIdMap[modifiedDefinition.NumId] = originalDefinition.NumId; // NOTE: Lets the reverter get the original NumId

            // Keeps the level and swaps only the NumId, so the paragraph keeps its place in the
            // list but takes its formatting from the copy.
            var newNumPr = numPr with { NumId = modifiedDefinition.NumId };

            // As in the deletion path, effective properties are written directly before the new
            // NumPr overrides the copied one.
            paragraph.Style = paragraph.Style
                .WithProperties(paragraphProperties)
                .WithProperty(newNumPr);
        }

        /// <summary>
        /// Compares the two strings: prev "1." and curr "1." (or both null) give None; prev "2."
        /// and curr null give Deleted; prev null and curr "3." give Inserted; prev "2." and curr
        /// "3." give Changed. An empty prev is not null, so prev "" with curr "1." is Changed, and
        /// InsertPreviousNumberingValueAsText then returns early.
        /// </summary>
        private static NumberingType DetermineNumberingType(Paragraph paragraph)
        {
            var prev = paragraph.PreviousNumberingValue;
            var curr = paragraph.CurrentNumberingValue;

            if (prev == curr)
            {
                return NumberingType.None;
            }
            if (curr is null)
            {
                return NumberingType.Deleted;
            }
            if (prev is null)
            {
                return NumberingType.Inserted;
            }
            return NumberingType.Changed;
        }

        /// <summary>
        /// Returns a copy of the definition with a new NumId whose level overrides carry each
        /// non-empty level's run properties with the redline style added. The result is cached by
        /// the original NumId regardless of redlineStyle; the only caller passes TextInsertion.
        /// </summary>
        private NumberingDefinition GetModifiedNumberingDefinition(
            NumberingDefinition numbering, RedlineTextStyle redlineStyle)
        {
            if (_numberingDefinitionCache.TryGetValue(numbering.NumId, out var definition))
            {
                return definition;
            }

            // Each override keeps the original level's existing StartOverride so numbering in the
            // copy can start where the original did.
            var overrides = numbering.GetEffectiveNumberingLevels(_numberingPart, _stylesPart)
                .Where(level => level.Level != NumberingLevel.Empty)
                .Select(level =>
                {
                    // Level overrides are looked up by their zero-based InstanceLevel. For
                    // example, level 0 reads the override for level 0.
                    int? startOverride = numbering.LevelOverrides[level.Level.InstanceLevel]?.StartOverride;
                    return CreateNumberingLevelOverride(level, redlineStyle, startOverride);
                });

            definition = numbering with
            {
                NumId = NumId.From(_numberingIdManager.GetNextId()),
                LevelOverrides = NumberingLevelOverrides.From(overrides)
            };

            // The copy is registered in both the cache and the document's numbering part, so later
            // paragraphs reuse it and the saved document contains it.
            _numberingDefinitionCache.Add(numbering.NumId, definition);
            _numberingPart.NumberingDefinitions.Add(definition.NumId, definition);

            return definition;
        }

        private static NumberingLevelOverride CreateNumberingLevelOverride(
            EffectiveNumberingLevel level, RedlineTextStyle redlineStyle, int? startOverride)
        {
            var newLevel = level.Level with
            {
                RunProperties = level.Level.RunProperties.WithProperties(RedlineStyleExtensions.StyleProperties(redlineStyle))
            };
            // The override's level index comes from the restyled level's InstanceLevel, and the
            // full restyled level is embedded in it.
            return new NumberingLevelOverride(newLevel.InstanceLevel, null, startOverride, newLevel);
        }

        /// <summary>
        /// Scans every paragraph in all content part roots, collecting the distinct NumIds from
        /// their effective properties.
        /// </summary>
        public void ClearNumberingReplacements()
        {
            var numIdsToRemove = _docx.ContentPartRoots
                .SelectMany(root => root.Descendants<Paragraph>())
                .Select(GetEffectiveParagraphProperties)
                .Select(props => props.GetValueOrDefault<NumPr>()?.NumId)
                .WhereNotNull()
                .Distinct()
                .ToList();


            foreach (var numId in numIdsToRemove)
            {
                // For a mapped id, clears start overrides on its partner definition and drops both
                // map entries. If a paragraph set holds both the original and the copy, the second
                // id no longer matches once the first has removed the pair.
                if (_numIdMap.TryGetValue(numId, out var originalNumId))
                {
                    RemoveOverrideOverrideStartOverride(originalNumId);

                    _numIdMap.Remove(numId);
                    _numIdMap.Remove(originalNumId);
                }
            }
        }

        /// <summary>
        /// Reverts the <see cref="NumberingLevelOverride.StartOverride"/> of each level override.
        /// </summary>
        private void RemoveOverrideOverrideStartOverride(NumId numId)
        {
            // Rebuilds the definition with every level override's StartOverride set to null,
            // keeping all other fields, and stores it back under the same NumId.
            var definition = _docx.MainDocumentPart.NumberingPart.NumberingDefinitions[numId];
            var levelOverrides = definition.LevelOverrides.Select(lvlOverride => lvlOverride with
            {
                StartOverride = null,
            });

            var newDefinition = definition with { LevelOverrides = NumberingLevelOverrides.From(levelOverrides) };
            _docx.MainDocumentPart.NumberingPart.NumberingDefinitions[numId] = newDefinition;
        }

        private ParagraphProperties GetEffectiveParagraphProperties(Paragraph paragraph)
        {
            return _styleCache.GetEffectiveParagraphProperties(paragraph);
        }

        private enum NumberingType
        {
            None,
            Deleted,
            Inserted,
            Changed
        }
    }
}
