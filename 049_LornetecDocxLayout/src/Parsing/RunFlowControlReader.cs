namespace Lornetec.Docx.Layout.Parsing;

using System;
using Lornetec.Docx.Layout.Model;
using OW = DocumentFormat.OpenXml.Wordprocessing;

/// <summary>
/// Decodes flow-control tokens (<c>w:tab</c>, <c>w:ptab</c>, <c>w:br</c>, <c>w:cr</c>,
/// <c>w:softHyphen</c>) inside runs, and tracks the per-run ordinal counters
/// used when stamping source paths. Tokens are only emitted inside the
/// "Show result" visibility branch.
/// </summary>
internal sealed class RunFlowControlReader
{
    private readonly FieldReader _fieldReader;
    private readonly RunProperties _baseProperties;
    private readonly string _sourcePath;

    private int _tabOrdinal;
    private int _breakOrdinal;
    private int _softHyphenOrdinal;

    public RunFlowControlReader(FieldReader fieldReader, RunProperties properties, string sourcePath)
    {
        _fieldReader = fieldReader;
        _baseProperties = properties;
        _sourcePath = sourcePath;
    }

    /// <summary>
    /// Common prelude for all Show-result-only flow controls: resolves effective
    /// properties and returns <c>null</c> when the run is <c>w:vanish</c> or
    /// result content should not be emitted.
    /// </summary>
    private T? Materialize<T>(Func<RunProperties, T> build) where T : class
    {
        var effective = RunPropertyResolver.ResultProperties(_fieldReader, _baseProperties);
        if (!_fieldReader.ShouldEmitResultContent() || effective.Vanish)
        {
            return null;
        }

        return build(effective);
    }

    internal Tab ReadTab()
    {
        var result = Materialize(effective => new Tab
        {
            RunProperties = effective,
            SourcePath = $"{_sourcePath}/tab[{_tabOrdinal}]",
        });
        // The ordinal advances even when the tab is suppressed, so each path index matches the
        // token's position in the source run, hidden ones included.
        _tabOrdinal++;
        return result!;
    }

    /// <summary>
    /// Positional tab per ECMA-376 §17.3.3.23 <c>w:ptab</c>.
    /// </summary>
    internal PositionalTab ReadPositionalTab(OW.PositionalTab positionalTab)
    {
        var result = Materialize(effective => new PositionalTab(
            RunTokenMap.MapPositionalTabBase(positionalTab.RelativeTo?.InnerText),
            RunTokenMap.MapPositionalTabAlignment(positionalTab.Alignment?.InnerText),
            RunTokenMap.MapPositionalTabLeader(positionalTab.Leader?.InnerText))
        {
            RunProperties = effective,
            SourcePath = $"{_sourcePath}/ptab[{_tabOrdinal}]",
        });

        // Tabs and positional tabs share one counter. A run holding tab, ptab, tab gives tab[0],
        // ptab[1], tab[2].
        _tabOrdinal++;
        return result!;
    }

    internal Break ReadBreak(OW.Break br)
    {
        var result = Materialize(effective => new Break(RunTokenMap.MapBreakKind(br.Type?.InnerText))
        {
            RunProperties = effective,
            Clear = RunTokenMap.MapBreakClear(br.Clear?.InnerText),
            SourcePath = $"{_sourcePath}/br[{_breakOrdinal}]",
        });

        // Breaks and carriage returns share one counter, so br and cr indices interleave in source
        // order.
        _breakOrdinal++;
        return result!;
    }

    /// <summary>
    /// A carriage return is read as a line break, and it yields null when the run is hidden or
    /// outside the result branch.
    /// </summary>
    internal Break? ReadCarriageReturn()
    {
        var result = Materialize(effective => new Break(BreakKind.Line)
        {
            RunProperties = effective,
            SourcePath = $"{_sourcePath}/cr[{_breakOrdinal}]",
        });

        // The counter advances whether or not a break was produced, which keeps later indices
        // stable.
        _breakOrdinal++;
        return result;
    }

    internal SoftHyphen ReadSoftHyphen()
    {
        // Soft hyphens carry no run properties. The resolved properties only decide whether the
        // hyphen is emitted.
        var result = Materialize(_ => new SoftHyphen
        {
            SourcePath = $"{_sourcePath}/softHyphen[{_softHyphenOrdinal}]",
        });

        _softHyphenOrdinal++;
        return result!;
    }
}
