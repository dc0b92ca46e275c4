/*
 * Marks changes to a paragraph's list numbering in a redline by comparing the paragraph's previous
 * and current numbering strings. A removed number is written back into the paragraph as text with
 * the deletion style, and the paragraph's list link is cleared. A new number is shown by pointing
 * the paragraph at a copy of its numbering definition whose levels carry the insertion style. A
 * changed number gets both treatments. Copies are cached per source definition and recorded as
 * pairs in _duplicateNumIds. Only Format fills those pairs, so RemoveDuplicateStartOverrides has
 * work only when it is called after the paragraphs have been formatted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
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
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Redline;

internal sealed class ParagraphNumberingFormatter
{
    private readonly DocxModel _document;
    private readonly RedlineSettings _redlineSettings;
    private readonly NumberingPart _numberingPart;
    private readonly StylesPart _stylesPart;
    private readonly EffectiveStyleCache _styleCache;
    /// <summary>
    /// Seeded in the constructor with the string of every existing NumId;
    /// GetOrCreateNumberingDefinition draws the ids for new definitions from it.
    /// </summary>
    private readonly StringIdManager _idManager = new("");
    /// <summary>
    /// Holds each original NumId mapped to its styled copy and each copy mapped back to its
    /// original, so a lookup by either id finds its partner.
    /// </summary>
    private readonly Dictionary<NumId, NumId> _duplicateNumIds = new();
    /// <summary>
    /// Keyed by source NumId, so each source definition is copied at most once however many
    /// paragraphs use it.
    /// </summary>
    private readonly Dictionary<NumId, NumberingDefinition> _numCache = new();

    public ParagraphNumberingFormatter(RedlineSettings redlineSettings, DocxModel document)
    {
        _redlineSettings = redlineSettings;
        _document = document;
        _numberingPart = document.MainDocumentPart.NumberingPart;
        _stylesPart = document.MainDocumentPart.StylesPart;
        _styleCache = document.MainDocumentPart.EffectiveStyleCache;
        _idManager.AddRange(_numberingPart.NumberingDefinitions.Keys.Select(numId => numId.ToString()));
    }

    public void Format(Paragraph paragraph)
    {
        // Gotcha: `paragraph.CurrentNumberingValue` will be null
        // both when the paragraph is inserted, when the paragraph is deleted and when there's some
        // error in MS Word's logic that tells us it shouldn't have a numbering value (maybe).

        // Similarly, `paragraph.PreviousNumberingValue` will be null both when the paragraph is
        // inserted and when there's an error in MS Word's logic that tells us it shouldn't have a numbering value (maybe).
        var numberingDiff = GetNumberingDifference(paragraph);
        // Traced through GetNumberingDifference: "1." to "2." gives Change, "1." to null gives
        // Delete, null to "1." gives Insert, and equal values (including both null) give None.
        switch (numberingDiff)
        {
            case NumberingDifference.None:
                break;
            case NumberingDifference.Delete:
                FormatDeletedNumberingAsText(paragraph);
                break;
            case NumberingDifference.Insert:
                StyleNumberingAsInsertion(paragraph);
                break;
            case NumberingDifference.Change:
                InsertPreviousNumberingValueAsText(paragraph);
                StyleNumberingAsInsertion(paragraph);
                break;
        }
    }

    private void FormatDeletedNumberingAsText(Paragraph paragraph)
    {
        ParagraphProperties paraProperties = _styleCache.GetEffectiveParagraphProperties(paragraph.AsReadOnly());
        // The numPr from the revision's previous properties comes first, since the current
        // properties may no longer carry the numbering that was removed; the effective current
        // properties are only the fallback.
        NumPr? numPr = paragraph.Style.Revision?.PreviousProperties.GetValueOrDefault<NumPr>()
                       ?? paraProperties.GetValueOrDefault<NumPr>();

        // With no numPr there is no level to take a style from, so the number is inserted using
        // the style of the paragraph's first run instead.
        if (numPr is null)
        {
            InsertPreviousNumberingValueAsTextWithoutStyling(paragraph);
            return;
        }

        if (numPr is not { NumId: { } numId, ILvl: { } ilvl })
        {
            throw new RedlineGenerationException("Expected numPr with non null id and ilvl");
        }

        // The effective level at ilvl supplies the base run style, and the deletion style is
        // layered on top of it.
        NumberingLevel nextLevel = _numberingPart.NumberingDefinitions[numId]
            .GetEffectiveNumberingLevel(ilvl, _numberingPart, _stylesPart).Level;

        RunProperties runProperties = nextLevel.RunProperties
            .WithProperties(_redlineSettings.TextDeletion.ToRunProperties());

        // AssertNotNull holds here because Delete is only chosen when previous differs from a null
        // current value, so previous is non-null.
        RedlineNumbering numbering = RedlineNumbering.Create(paragraph.PreviousNumberingValue.AssertNotNull())
                                     with
                                     {
                                         Style = new Style<RunProperties>
                                         {
                                             Properties = runProperties
                                         }
                                     };

        // Word's behaviour seems to be to not strikethrough symbols, so also ensure that
        // we're not underling symbol fonts
        if (numbering.Style.Properties.GetValueOrDefault<RFonts>() is { } fonts && (fonts.Ascii == "Symbol" || fonts.HAnsi == "Symbol"))
        {
            numbering = numbering with
            {
                Style = numbering.Style.WithoutProperty<RFonts>()
            };
        }


        // Reproduces the separator after the number: a tab, a space or nothing; any other suffix
        // value throws.
        Text? suffix = nextLevel.Suffix switch
        {
            NumberingLevelSuffix.TAB => Text.Create("\t"),
            NumberingLevelSuffix.SPACE => Text.Create(" "),
            NumberingLevelSuffix.NOTHING => null,
            _ => throw new InvalidOperationException(),
        };

        // In WordprocessingML a numId of 0 means no numbering, so this stops the paragraph from
        // also showing a live number beside the inserted text.
        NumPr clearNumIdProperty = new(NumId.From("0"), ilvl: null);

        // The old number and its suffix go in front of the existing content.
        paragraph.AddFirst(numbering, suffix);
        // The effective properties are copied onto the paragraph's direct style first, and then
        // numPr is replaced with the clearing value.
        paragraph.Style = paragraph.Style
            .WithProperties(paraProperties)
            .WithProperty(clearNumIdProperty);
    }

    /// <summary>
    /// Used for Change only: adds the old number as deletion-styled text and leaves the new number
    /// to StyleNumberingAsInsertion, which Format calls right after it.
    /// </summary>
    private void InsertPreviousNumberingValueAsText(Paragraph paragraph)
    {
        NumPr? numPr = paragraph.Style.Revision?.PreviousProperties.GetValueOrDefault<NumPr>()
                       ?? _styleCache.GetEffectiveParagraphProperties(paragraph.AsReadOnly())
                           .GetValueOrDefault<NumPr>();

        if (numPr is null)
        {
            InsertPreviousNumberingValueAsTextWithoutStyling(paragraph);
            return;
        }

        if (numPr is not { NumId: { } numId, ILvl: { } ilvl })
        {
            throw new RedlineGenerationException("Expected numPr with non null id and ilvl");
        }

        RunProperties runProperties = _numberingPart.NumberingDefinitions[numId]
            .GetEffectiveNumberingLevel(ilvl, _numberingPart, _stylesPart).Level
            .RunProperties
            .WithProperties(_redlineSettings.TextDeletion.ToRunProperties());

        RedlineNumbering numbering = RedlineNumbering.Create(paragraph.PreviousNumberingValue.AssertNotNull())
                                     with
                                     {
                                         Style = new Style<RunProperties>
                                         {
                                             Properties = runProperties
                                         }
                                     };

        // Word's behaviour seems to be to not strikethrough symbols, so also ensure that
        // we're not underling symbol fonts
        if (numbering.Style.Properties.GetValueOrDefault<RFonts>() is { } fonts && (fonts.Ascii == "Symbol" || fonts.HAnsi == "Symbol"))
        {
            numbering = numbering with
            {
                Style = numbering.Style.WithoutProperty<RFonts>()
            };
        }

        // NOTE: Unlike FormatDeletedNumberingAsText, don't need to remove the previous numbering
        // or splice in a suffix, as that's going to be done automatically when we move on to styling the new numbering
        paragraph.AddFirst(numbering);
    }

    /// <summary>
    /// Fallback when no numPr is found. The base style is the first styled run's properties, or
    /// RunProperties.Empty if there are none, with the deletion style applied on top.
    /// </summary>
    private void InsertPreviousNumberingValueAsTextWithoutStyling(Paragraph paragraph)
    {
        RedlineNumbering numbering =
            RedlineNumbering.Create(paragraph.PreviousNumberingValue.AssertNotNull())
            with
            {
                Style = new Style<RunProperties>
                {
                    Properties = (paragraph.Content.OfType<IStyledRunContent>().FirstOrDefault()?.Style.Properties
                                  ?? RunProperties.Empty)
                                 .WithProperties(_redlineSettings.TextDeletion.ToRunProperties()),
                },
            };

        paragraph.AddFirst(numbering);
    }


    private void StyleNumberingAsInsertion(Paragraph paragraph)
    {
        ParagraphProperties paraProperties = _styleCache.GetEffectiveParagraphProperties(paragraph.AsReadOnly());
        NumPr? numPr = paraProperties.GetValueOrDefault<NumPr>();

        // Insert and Change are only reached when the current value is non-null, so the paragraph
        // is expected to have a full numPr, and the method throws otherwise.
        if (numPr is not { NumId: { } numId, ILvl: { } ilvl })
        {
            throw new RedlineGenerationException("Expected numPr with non null id and ilvl");
        }

        NumberingDefinition existingNumberingDefinition = _numberingPart.NumberingDefinitions[numId];

        NumberingDefinition inserted = GetOrCreateNumberingDefinition(
            existingNumberingDefinition,
            _redlineSettings.TextInsertion
        );

        // Both directions are stored so that RemoveDuplicateStartOverrides can start from
        // whichever id a paragraph still uses.
        _duplicateNumIds[existingNumberingDefinition.NumId] = inserted.NumId;
        _duplicateNumIds[inserted.NumId] = existingNumberingDefinition.NumId;

        // Only NumId is swapped; ilvl and the other numPr fields are kept.
        NumPr numPrReplacement = numPr with { NumId = inserted.NumId };

        paragraph.Style = paragraph.Style
            .WithProperties(paraProperties)
            .WithProperty(numPrReplacement);
    }

    /// <summary>
    /// Uses plain string equality, so two nulls count as no difference.
    /// </summary>
    private static NumberingDifference GetNumberingDifference(Paragraph paragraph)
    {
        string? previousValue = paragraph.PreviousNumberingValue;
        string? currentValue = paragraph.CurrentNumberingValue;

        if (previousValue == currentValue)
        {
            return NumberingDifference.None;
        }

        if (currentValue is null)
        {
            return NumberingDifference.Delete;
        }

        if (previousValue is null)
        {
            return NumberingDifference.Insert;
        }

        return NumberingDifference.Change;
    }

    /// <summary>
    /// Returns the cached copy for a source if there is one. Otherwise it clones the source with a
    /// fresh NumId and builds one override for every non-empty effective level. Each override
    /// carries that level with the given style merged into its run properties, plus the source's
    /// start override at that level. The new definition is cached and added to the numbering part.
    /// </summary>
    private NumberingDefinition GetOrCreateNumberingDefinition(NumberingDefinition source, RedlineTextStyle style)
    {
        if (_numCache.TryGetValue(source.NumId, out NumberingDefinition? value))
        {
            return value;
        }

        IEnumerable<NumberingLevelOverride> overrides = source.GetEffectiveNumberingLevels(_numberingPart, _stylesPart)
            .Where((level) => level.Level != NumberingLevel.Empty)
            .Select(level =>
            {
                // Level overrides are looked up by their zero-based instance level.
                int? startOverride = source.LevelOverrides[level.Level.InstanceLevel]?.StartOverride;
                return FormatOverride(level, style, startOverride);
            });

        NumberingDefinition result = source with
        {
            NumId = NumId.From(_idManager.GetNextId()),
            LevelOverrides = NumberingLevelOverrides.From(overrides)
        };

        _numCache.Add(source.NumId, result);
        _numberingPart.NumberingDefinitions.Add(result.NumId, result);

        return result;
    }

    /// <summary>
    /// The override embeds the whole updated level, so the copy redefines that level outright
    /// rather than inheriting it. Its second argument is null.
    /// </summary>
    private static NumberingLevelOverride FormatOverride(EffectiveNumberingLevel effectiveNumberingLevel, RedlineTextStyle style, int? startOverride)
    {
        NumberingLevel updatedLevel = effectiveNumberingLevel.Level with
        {
            RunProperties = effectiveNumberingLevel.Level.RunProperties.WithProperties(style.ToRunProperties())
        };

        return new NumberingLevelOverride(updatedLevel.InstanceLevel, null, startOverride, updatedLevel);
    }

    /// <summary>
    /// Collects the distinct NumIds actually referenced by paragraphs across all content part
    /// roots. For each id found in a pair, it clears the start overrides on the partner and removes
    /// the pair. For example, if original 5 and copy 9 are both used, meeting 5 clears the start
    /// overrides on 9 and removes both entries, so 9 is then skipped. If only 9 is used, the
    /// overrides on 5 are cleared.
    /// </summary>
    public void RemoveDuplicateStartOverrides()
    {
        // ToList gathers every id before any numbering definition is rewritten inside the loop.
        foreach (NumId numId in _document.ContentPartRoots
                     .SelectMany(root => root.Descendants<Paragraph>())
                     .Select(para => _styleCache.GetEffectiveParagraphProperties(para.AsReadOnly()))
                     .Select(props => props.GetValueOrDefault<NumPr>()?.NumId)
                     .WhereNotNull()
                     .Distinct()
                     .ToList())
        {
            if (_duplicateNumIds.TryGetValue(numId, out NumId? previousValue))
            {
                RemoveStartOverride(previousValue);
                _duplicateNumIds.Remove(numId);
                _duplicateNumIds.Remove(previousValue);
            }
        }
    }

    /// <summary>
    /// Rebuilds the definition with every override's StartOverride set to null while keeping the
    /// other fields, and replaces the entry under the same NumId.
    /// </summary>
    private void RemoveStartOverride(NumId numId)
    {
        NumberingDefinition original = _document.MainDocumentPart.NumberingPart.NumberingDefinitions[numId];
        IEnumerable<NumberingLevelOverride> @new = original.LevelOverrides.Select((lvlOverride) => lvlOverride with
        {
            StartOverride = null
        });
        NumberingDefinition withoutStartOverride = original with
        {
            LevelOverrides = NumberingLevelOverrides.From(@new)
        };
        _document.MainDocumentPart.NumberingPart.NumberingDefinitions[numId] = withoutStartOverride;
    }


    private enum NumberingDifference
    {
        None,
        Delete,
        Insert,
        Change,
    }
}
