/*
 * Produces footnote reference marks from a FootnoteCounter. Each generator holds an ordinal
 * format, a starting offset and a restart rule. Default gives decimal format, offset 1 and
 * continuous numbering, and With or From lay settings from a footnotePr element over those by
 * reading numFmt, numStart and numRestart. At then formats either the counter's running total or
 * its per-section offset, depending on the rule.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Numbering;

internal class FootnoteMarkGenerator
{
    private readonly Ordinal _ordinal;
    private readonly int _numOffset;
    private readonly FootnoteRestartRule _restartNumber;

    private FootnoteMarkGenerator(Ordinal ordinal, int numOffset, FootnoteRestartRule restartNumber)
    {
        _ordinal = ordinal;
        _numOffset = numOffset;
        _restartNumber = restartNumber;
    }

    /// <summary>
    /// Under Continuous, numOffset 1 and Current 3 ask the ordinal for 4; under EachSection the
    /// per-section CurrentOffset is used instead. Any other rule, including EachPage, gives the
    /// literal X.
    /// </summary>
    public string At(FootnoteCounter counter)
    {
        return _restartNumber switch
        {
            FootnoteRestartRule.Continuous => _ordinal.At(_numOffset + counter.Current).AssertNotNull(),
            FootnoteRestartRule.EachSection => _ordinal.At(_numOffset + counter.CurrentOffset).AssertNotNull(),
            _ => "X"
        };
    }

    public static FootnoteMarkGenerator Default()
    {
        return Default(OrdinalFormat.Decimal);
    }
    
    public static FootnoteMarkGenerator Default(OrdinalFormat format)
    {
        var ordinal = OrdinalFactory.Create(format);
        return new FootnoteMarkGenerator(ordinal, 1, FootnoteRestartRule.Continuous);
    }

    public FootnoteMarkGenerator With(IReadOnlyXElement? footnotePr)
    {
        // Each setting is replaced only when footnotePr supplies it, so a null footnotePr returns
        // the same settings.
        var ordinal = FindOrdinal(footnotePr) ?? _ordinal;
        var start = FindNumOffset(footnotePr) ?? _numOffset;
        var rule = FindRestartNumberRule(footnotePr) ?? _restartNumber;
        
        return new FootnoteMarkGenerator(ordinal, start, rule);
    }

    public static FootnoteMarkGenerator From(IReadOnlyXElement footnotePr)
    {
        return Default().With(footnotePr);
    }

    private static Ordinal? FindOrdinal(IReadOnlyXElement? footnotePr)
    {
        var value = footnotePr?.Element(XNames.W.numFmt)?.Attribute(XNames.W.val)?.Value;

        if (value is null)
            return null;

        // Matched against OrdinalFormat names ignoring case; an unrecognized format throws instead
        // of falling back.
        if (!Enum.TryParse(value, ignoreCase: true, out OrdinalFormat format))
            throw new ArgumentOutOfRangeException(null, null, "unknown numbering format");

        return OrdinalFactory.Create(format);
    }

    private static int? FindNumOffset(IReadOnlyXElement? footnotePr)
    {
        var value = footnotePr?.Element(XNames.W.numStart)?.Attribute(XNames.W.val)?.Value;

        if (value is null)
            return null;
        
        return value.ToInt();
    }

    private static FootnoteRestartRule? FindRestartNumberRule(IReadOnlyXElement? footnotePr)
    {
        var value = footnotePr?.Element(XNames.W.numRestart)?.Attribute(XNames.W.val)?.Value;

        // Values are matched exactly and case-sensitively; an unrecognized value throws, while an
        // absent element or attribute leaves the rule unchanged.
        switch (value)
        {
            case null:
                return null;
            case "continuous":
                return FootnoteRestartRule.Continuous;
            case "eachSect":
                return FootnoteRestartRule.EachSection;
            case "eachPage":
                return FootnoteRestartRule.EachPage;
            
            default:
                throw new InvalidOperationException("unknown restart number value: " + value);
        }
    }
}
