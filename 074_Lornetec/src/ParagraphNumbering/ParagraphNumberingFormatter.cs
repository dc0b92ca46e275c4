/*
 * Turns tracked changes in paragraph numbering into visible redline markup. For each paragraph,
 * FormatParagraphNumbering compares the previous and current numbering values. A removed number
 * becomes struck-through text and the paragraph's numbering is switched off. An added number is
 * shown by pointing the paragraph at a surrogate numbering definition whose level run properties
 * carry the insertion styling, and a changed number gets both. Surrogates are made once per
 * original numbering id, added to the shared numbering part and paired in two maps. After
 * paragraphs are formatted, RemoveTrackedNumberingDefinitions uses the pairing map to clear start
 * overrides on the paired definitions of ids still referenced.
 */
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Redline;
using Lornetec.Utilities.NetStandard.Extensions;
using RunPropertyMapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParagraphNumbering
{
    internal sealed class ParagraphNumberingFormatter
    {
        private readonly DocxModel _docxModel;
        private readonly RedlineSettings _redlineSettings;
        private readonly NumberingPart _numberingPart;
        private readonly StylesPart _stylesPart;
        private readonly EffectiveStyleCache _effectiveStyleCache;
        private readonly StringIdManager _numIdManager;
        /// <summary>
        /// Holds both directions of each original/surrogate pairing, so a lookup works from either
        /// id; RemoveTrackedNumberingDefinitions reads and empties it.
        /// </summary>
        private readonly Dictionary<NumId, NumId> _modifiedAbstractNumIdSurrogates = new();
        /// <summary>
        /// Caches one surrogate per original NumId, so every inserted paragraph on the same list
        /// references a single surrogate instead of each creating its own.
        /// </summary>
        private readonly Dictionary<NumId, NumberingDefinition> _numberingDefinitionSurrogates = new();

        public ParagraphNumberingFormatter(RedlineSettings redlineSettings, DocxModel docxModel)
        {
            _numIdManager = new StringIdManager();

            _redlineSettings = redlineSettings;
            _docxModel = docxModel;
            _numberingPart = docxModel.MainDocumentPart.NumberingPart;
            _stylesPart = docxModel.MainDocumentPart.StylesPart;
            _effectiveStyleCache = docxModel.MainDocumentPart.EffectiveStyleCache;

            // Every existing numbering id is registered with the id manager before any surrogate
            // is requested, so GetNextId in GetModifiedNumberingDefinition is called against a set
            // that already holds them.
            _numIdManager.AddRange(_numberingPart.NumberingDefinitions.Keys.Select(numId => numId.ToString()));
        }

        public void FormatParagraphNumbering(Paragraph paragraph)
        {
            if (IsParagraphMarkDeletion(paragraph))
            {
                // This paragraph is holding information about a paragraph deletion. We don't need to do anything here. 
                return;
            }

            // Example: previous "1." and current "2." give Modified, which first adds the old
            // number as deleted text and then restyles the live number as inserted.
            var numberStatus = GetNumberingStatus(paragraph);

            switch (numberStatus)
            {
                case NumberingChange.Unchanged: return; // Nothing to do.
                case NumberingChange.Deleted:
                    FormatDeletedNumberingAsText(paragraph);
                    return;
                case NumberingChange.Inserted:
                    InsertCurrentNumberingValueAsText(paragraph);
                    return;
                case NumberingChange.Modified:
                    InsertPreviousNumberingValueAsText(paragraph);
                    InsertCurrentNumberingValueAsText(paragraph);
                    return;
            }
        }

        private static bool IsParagraphMarkDeletion(Paragraph paragraph)
        {
            // If the previous element was a paragraph with with its paragraph mark marked as delete it signals that this
            // paragraph should be a paragraph mark deletion so we don't want to add any numbering metadata.
            return paragraph.PreviousElement is Paragraph previousParagraph
                && previousParagraph.ParagraphMarkerStyle.Properties.TryGet<SpecVanish>(out var vanish)
                && vanish.Value;
        }

        private void FormatDeletedNumberingAsText(Paragraph paragraph)
        {
            if (paragraph.PreviousNumberingValue.IsNullOrEmpty())
            {
                // NumId "0" turns numbering off for the paragraph in WordprocessingML. This
                // happens even when there is no old value to show, so a previous value of "" with
                // no current value still loses its number.
                paragraph.Style = paragraph.Style.WithProperty(new NumPr(new NumId("0")));
                return;
            }

            var effectiveParagraphProperties = _effectiveStyleCache.GetEffectiveParagraphProperties(paragraph.AsReadOnly());
            // Prefers the NumPr recorded as the revision's previous properties, which is the
            // numbering before the tracked change, and falls back to the effective properties only
            // when no revision supplies one.
            var numberingProps = paragraph.Style.Revision?.PreviousProperties.GetValueOrDefault<NumPr>()
                ?? effectiveParagraphProperties.GetValueOrDefault<NumPr>();
            if (numberingProps is null)
            {
                InsertPreviousNumberingValueAsTextWithoutStyling(paragraph);
                return;
            }

            if (numberingProps is not { NumId: not null, ILvl: not null }) throw new RedlineGenerationException("Expected numPr with non null id and ilvl");
            var (abstractDefinitionId, level) = (numberingProps.NumId, (int)numberingProps.ILvl);

            // An unknown id returns without adding text or turning numbering off, so the paragraph
            // style stays as it was.
            if (!_numberingPart.NumberingDefinitions.TryGetValue(abstractDefinitionId, out var numberingDefinition))
            {
                return;
            }

            var effectiveLevel = numberingDefinition.GetEffectiveNumberingLevel(level, _numberingPart, _stylesPart);
            var levelDefinition = effectiveLevel.Level;
            // Starts from the list level's own run formatting and adds the deletion styling, so
            // the struck number keeps the font and size the list would have shown.
            var strikeThroughProps = levelDefinition.RunProperties.WithProperties(_redlineSettings.TextDeletion.ToRun());
            var redlineNumberContent = RedlineNumbering.Create(paragraph.PreviousNumberingValue.AssertNotNull());
            redlineNumberContent.Style = new Style<RunProperties>
                {
                    Properties = strikeThroughProps
                };

            // Symbol fonts don't support strikethrough we can remove it
            var rFontChecker = redlineNumberContent.Style.Properties.GetValueOrDefault<RFonts>();
            if (rFontChecker is not null && (rFontChecker.Ascii == "Symbol" || rFontChecker.HAnsi == "Symbol"))
            {
                redlineNumberContent.Style = redlineNumberContent.Style.WithoutProperty<RFonts>();
            }

            // Reproduces the separator the list level would put after the number, so the text that
            // replaces real numbering keeps the same spacing. Any suffix value other than these
            // three throws.
            Text? bulletLevelSuffixText = levelDefinition.Suffix switch
            {
                NumberingLevelSuffix.Space => Text.Create(" "),
                NumberingLevelSuffix.Tab => Text.Create("\t"),
                NumberingLevelSuffix.Nothing => null,
                _ => throw new InvalidOperationException()
            };

            var numPr = new NumPr(new NumId("0"));

            paragraph.AddFirst(redlineNumberContent, bulletLevelSuffixText);
            // The effective paragraph properties are copied into the direct style before numbering
            // is switched off, and the NumPr with id "0" is applied after that copy.
            paragraph.Style = paragraph.Style
                .WithProperties(effectiveParagraphProperties)
                .WithProperty(numPr);
        }

        /// <summary>
        /// Unlike FormatDeletedNumberingAsText, this adds no suffix and leaves the paragraph style
        /// alone. The paragraph stays numbered, and InsertCurrentNumberingValueAsText then restyles
        /// the live number.
        /// </summary>
        private void InsertPreviousNumberingValueAsText(Paragraph paragraph)
        {
            // An empty previous value means there is nothing to show, so the method returns
            // without touching the paragraph.
            if (paragraph.PreviousNumberingValue.IsNullOrEmpty())
            {
                return;
            }

            var numberingProps = paragraph.Style.Revision?.PreviousProperties.GetValueOrDefault<NumPr>()
                ?? _effectiveStyleCache.GetEffectiveParagraphProperties(paragraph.AsReadOnly()).GetValueOrDefault<NumPr>();

            if (numberingProps is null)
            {
                InsertPreviousNumberingValueAsTextWithoutStyling(paragraph);
                return;
            }

            // Only a NumPr that has both an id and a level can be resolved to a list level. A
            // partial one throws, while a missing one was already handled above.
            if (numberingProps is not { NumId: not null, ILvl: not null }
            ) throw new RedlineGenerationException("Expected numPr with non null id and ilvl");
            var (abstractDefinitionId, level) = (numberingProps.NumId, (int)numberingProps.ILvl);

            if (!_numberingPart.NumberingDefinitions.TryGetValue(abstractDefinitionId, out var numberingDefinition))
            {
                return;
            }

            var effectiveLevel = numberingDefinition.GetEffectiveNumberingLevel(level, _numberingPart, _stylesPart);
            var levelDefinition = effectiveLevel.Level;

            var strikeThroughProps = levelDefinition.RunProperties.WithProperties(_redlineSettings.TextDeletion.ToRun());
            var redlineNumberContent = RedlineNumbering.Create(paragraph.PreviousNumberingValue.AssertNotNull());
            redlineNumberContent.Style = new Style<RunProperties>
                {
                    Properties = strikeThroughProps
                };

            // Symbol fonts don't support strikethrough we can remove it
            var rFontChecker = redlineNumberContent.Style.Properties.GetValueOrDefault<RFonts>();
            if (rFontChecker is not null && (rFontChecker.Ascii == "Symbol" || rFontChecker.HAnsi == "Symbol"))
            {
                redlineNumberContent.Style = redlineNumberContent.Style.WithoutProperty<RFonts>();
            }

            paragraph.AddFirst(redlineNumberContent);
        }

        /// <summary>
        /// Used when no NumPr can be found. The formatting of the paragraph's first styled run
        /// stands in for the list level's formatting, and the deletion styling is added on top. A
        /// paragraph with no styled runs starts from RunProperties.Empty.
        /// </summary>
        private void InsertPreviousNumberingValueAsTextWithoutStyling(Paragraph paragraph)
        {
            var redlineNumberContent = RedlineNumbering.Create(paragraph.PreviousNumberingValue.AssertNotNull());

            var props = paragraph.Content
                .OfType<IStyledRunContent>()
                .FirstOrDefault()?.Style.Properties ?? RunProperties.Empty;

            props = props.WithProperties(_redlineSettings.TextDeletion.ToRun());

            redlineNumberContent.Style = new Style<RunProperties>() { Properties = props };

            paragraph.AddFirst(redlineNumberContent);
        }

        /// <summary>
        /// Called for Inserted and Modified paragraphs, which have a current number, so their
        /// effective properties are expected to hold a complete NumPr.
        /// </summary>
        private void InsertCurrentNumberingValueAsText(Paragraph paragraph)
        {
            var effectiveParagraphProperties = _effectiveStyleCache.GetEffectiveParagraphProperties(paragraph.AsReadOnly());
            var numberingProps = effectiveParagraphProperties.GetValueOrDefault<NumPr>();

            if (numberingProps is not { NumId: not null, ILvl: not null })
            {
                throw new RedlineGenerationException("Expected numPr with non null id and ilvl");
            }

            // The level is discarded because the surrogate overrides every non-empty level, so any
            // level on the paragraph renders with insertion styling.
            var (abstractDefinitionId, _) = (numberingProps.NumId, (int)numberingProps.ILvl);

            if (!_numberingPart.NumberingDefinitions.TryGetValue(abstractDefinitionId, out var numberingDefinition))
            {
                return;
            }

            var modifiedNumberingDefinition = GetModifiedNumberingDefinition(numberingDefinition, _redlineSettings.TextInsertion);

            // Both directions are stored so that RemoveTrackedNumberingDefinitions can match a
            // paragraph whether it references the original id or the surrogate id.
            _modifiedAbstractNumIdSurrogates[numberingDefinition.NumId] = modifiedNumberingDefinition.NumId;
            _modifiedAbstractNumIdSurrogates[modifiedNumberingDefinition.NumId] = numberingDefinition.NumId;

            // Only NumId is replaced, and ILvl and any other NumPr members are copied unchanged by
            // the record 'with' expression.
            var modifiedNumPr = numberingProps with { NumId = modifiedNumberingDefinition.NumId };

            // The effective properties are copied into the direct style before the surrogate NumPr
            // is applied, as in FormatDeletedNumberingAsText.
            paragraph.Style = paragraph.Style
                    .WithProperties(effectiveParagraphProperties)
                    .WithProperty(modifiedNumPr);
        }

        /// <summary>
        /// Equal values, including both null, count as Unchanged. Otherwise a null current value
        /// means Deleted, a null previous value means Inserted, and anything else means Modified.
        /// Example: previous null and current "a)" give Inserted.
        /// </summary>
        private static NumberingChange GetNumberingStatus(Paragraph paragraph)
        {
            var previousValue = paragraph.PreviousNumberingValue;
            var currentValue = paragraph.CurrentNumberingValue;

            var numberStatus = previousValue == currentValue
                ? NumberingChange.Unchanged
                : currentValue is null
                    ? NumberingChange.Deleted
                    : previousValue is null
                        ? NumberingChange.Inserted
                        : NumberingChange.Modified;
            return numberStatus;
        }

        /// <summary>
        /// Returns the cached surrogate for this NumId if there is one. Otherwise it builds a copy
        /// under a fresh id, with an override for each non-empty effective level.
        /// </summary>
        private NumberingDefinition GetModifiedNumberingDefinition(NumberingDefinition abstractDefinition, RedlineTextStyle textStyle)
        {
            if (_numberingDefinitionSurrogates.TryGetValue(abstractDefinition.NumId, out var existingDefinition))
            {
                return existingDefinition;
            }

            var levelOverrides = abstractDefinition
                .GetEffectiveNumberingLevels(_numberingPart, _stylesPart)
                .Where(level => level.Level != NumberingLevel.Empty)
                .Select(level =>
                {
                    // InstanceLevel is zero-based here. For example, InstanceLevel 0
                    // reads override slot 0. The original start override is carried over so the
                    // substitute list begins at the same number.
                    var startOverride = abstractDefinition.LevelOverrides[level.Level.InstanceLevel]?.StartOverride;

                    return CreateModifiedLevelOverride(level, textStyle, startOverride);
                });

            // The record copy keeps every other member of the original definition; only the id and
            // the level overrides differ.
            var modifiedDefinition = abstractDefinition with
            {
                NumId = NumId.From(_numIdManager.GetNextId()),
                LevelOverrides = NumberingLevelOverrides.From(levelOverrides)
            };

            // The surrogate is added to the cache and to the numbering part, so paragraphs given
            // the new id resolve to this definition through NumberingDefinitions. The cache check
            // above keeps the same NumId from being added twice.
            _numberingDefinitionSurrogates.Add(abstractDefinition.NumId, modifiedDefinition);
            _numberingPart.NumberingDefinitions.Add(modifiedDefinition.NumId, modifiedDefinition);

            return modifiedDefinition;
        }

        private static NumberingLevelOverride CreateModifiedLevelOverride(EffectiveNumberingLevel level, RedlineTextStyle textStyle, int? startOverride)
        {
            // Appends the text style's run properties to the level's own run properties, so the
            // list number is drawn with the redline formatting while keeping the level's other run
            // settings.
            var numberingLevel = level.Level with { RunProperties = level.Level.RunProperties.WithProperties(textStyle.ToRun()) };
            return new NumberingLevelOverride(numberingLevel.InstanceLevel, null, startOverride, numberingLevel);
        }

        /// <summary>
        /// For every numbering id still used by a paragraph in the document that is paired with a surrogate created
        /// in this process, clears the start overrides of its paired numbering definition and forgets the pairing.
        /// </summary>
        public void RemoveTrackedNumberingDefinitions()
        {
            // Gathers the distinct NumIds that the effective properties of paragraphs in every
            // content root resolve to. Only ids still referenced after formatting are considered.
            var abstractDefinitionIdsToReplace = _docxModel.ContentPartRoots
                .SelectMany(root => root.Descendants<Paragraph>())
                .Select(GetEffectiveParagraphProperties)
                .Select(props => props.GetValueOrDefault<NumPr>()?.NumId)
                .WhereNotNull()
                .Distinct()
                .ToList();

            foreach (var abstractDefinitionId in abstractDefinitionIdsToReplace)
            {
                // Both directions are removed, so a pair whose two ids are both still referenced
                // is handled only once.
                if (_modifiedAbstractNumIdSurrogates.TryGetValue(abstractDefinitionId, out var surrogateId))
                {
                    RemoveLevelOverrides(surrogateId);
                    _modifiedAbstractNumIdSurrogates.Remove(abstractDefinitionId);
                    _modifiedAbstractNumIdSurrogates.Remove(surrogateId);
                }
            }
        }

        private void RemoveLevelOverrides(NumId surrogate)
        {
            // The definition is looked up through the model's numbering part, which is the same
            // part held in _numberingPart.
            var numberingDefinition = _docxModel.MainDocumentPart.NumberingPart.NumberingDefinitions[surrogate];

            // Each override keeps its level and formatting; only StartOverride is set to null.
            var clearedLevels = numberingDefinition.LevelOverrides.Select(lvlOverride => lvlOverride with { StartOverride = null });

            var updatedDefinition = numberingDefinition with
            {
                LevelOverrides = NumberingLevelOverrides.From(clearedLevels)
            };

            // Definitions are replaced rather than edited in place, so the updated copy is written
            // back under the same id.
            _docxModel.MainDocumentPart.NumberingPart.NumberingDefinitions[surrogate] = updatedDefinition;
        }

        private ParagraphProperties GetEffectiveParagraphProperties(Paragraph paragraph) =>
            _effectiveStyleCache.GetEffectiveParagraphProperties(paragraph.AsReadOnly());

        /// <summary>
        /// The four outcomes of GetNumberingStatus. Each one selects a branch in
        /// FormatParagraphNumbering.
        /// </summary>
        private enum NumberingChange
        {
            Unchanged,
            Deleted,
            Inserted,
            Modified
        }
    }
}
