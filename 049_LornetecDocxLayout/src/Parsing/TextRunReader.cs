using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using RunProperties = Lornetec.Docx.Layout.Model.RunProperties;

namespace Lornetec.Docx.Layout.Parsing;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

/// <summary>
/// Materializes the text-bearing elements of a run — <c>w:t</c> / <c>w:delText</c>,
/// <c>w:noBreakHyphen</c>, <c>w:sym</c>, and a text run's literal tab characters (ECMA-376 §17.3.3) —
/// in document order, with the per-source-run element counter the <c>SourcePath</c>s use.
/// Field filtering (instruction vs result) runs before any text is accepted.
/// </summary>
internal sealed class TextRunReader
{
    private readonly FieldReader _fieldReader;
    private readonly RunProperties _properties;
    private readonly string _sourcePath;
    private int _index;

    /// <summary>Reads the text-bearing elements of one source run (records nothing if filtered out).</summary>
    public TextRunReader(FieldReader fieldReader, RunProperties properties, string sourcePath)
    {
        _fieldReader = fieldReader;
        _properties = properties;
        _sourcePath = sourcePath;
    }

    /// <summary>A <c>w:t</c> element (ECMA-376 §17.3.3.31): its (line-control-normalized) text, or null when filtered.</summary>
    internal TextRun? ReadText(Text text)
    {
        TextRun? result = null;
        if (text.Text.Length > 0)
        {
            if (_fieldReader.ShouldEmitResultContent())
            {
                result = new TextRun(LineControlsAsSpaces(text.Text), RunPropertyResolver.ResultProperties(_fieldReader, _properties)) { SourcePath = $"{_sourcePath}/t[{_index}]" };
                // Called only after a piece is emitted, so the field reader learns the result has
                // started to produce visible text.
                _fieldReader.NoteResultText();
            }
            else
            {
                // Text outside the result still hands its properties to the field reader, so a
                // later result can pick them up.
                _fieldReader.CaptureDeferredResultProperties(_properties);
            }
        }
        // The counter advances even for empty or filtered text, so the SourcePath indices stay
        // tied to element position within the source run rather than to emitted pieces.
        _index++;
        return result;
    }

    /// <summary>ECMA-376 §17.3.1.90: line feed and carriage return aren't characters in WordprocessingML text and display as spaces.</summary>
    internal static string LineControlsAsSpaces(string text) =>
        text.AsSpan().IndexOfAny('\n', '\r') >= 0 ? text.Replace('\n', ' ').Replace('\r', ' ') : text;

    /// <summary>ECMA-376 §17.3.1.90: a text run's unescaped tab characters are document tabs — each its own <see cref="Tab"/>, its text pieces their own runs.</summary>
    internal static IEnumerable<Inline> SplitLiteralTabs(TextRun run)
    {
        if (!run.Text.Contains('\t'))
        {
            yield return run;
            yield break;
        }
        var pieces = run.Text.Split('\t');
        for (var i = 0; i < pieces.Length; i++)
        {
            // A tab goes between each pair of pieces, so "a\tb\t" gives a, tab[0], b, tab[1];
            // hidden runs lose their tabs but keep their text pieces.
            if (i > 0 && !run.Properties.Vanish) yield return new Tab { RunProperties = run.Properties, SourcePath = $"{run.SourcePath}/tab[{i - 1}]" };
            // Empty pieces from leading, trailing or doubled tabs are dropped; every text piece
            // keeps the parent's SourcePath, only the tabs get their own suffix.
            if (pieces[i].Length > 0) yield return new TextRun(pieces[i], run.Properties) { SourcePath = run.SourcePath };
        }
    }

    /// <summary>A <c>w:delText</c> element (ECMA-376 §17.3.3.9) — a revision-deleted run's text.</summary>
    internal TextRun? ReadDeletedText(DeletedText deletedText)
    {
        TextRun? result = null;
        if (deletedText.Text.Length > 0)
        {
            if (_fieldReader.ShouldEmitResultContent())
            {
                result = new TextRun(LineControlsAsSpaces(deletedText.Text), RunPropertyResolver.ResultProperties(_fieldReader, _properties)) { SourcePath = $"{_sourcePath}/delText[{_index}]" };
                _fieldReader.NoteResultText();
            }
            else
            {
                _fieldReader.CaptureDeferredResultProperties(_properties);
            }
        }
        _index++;
        return result;
    }

    /// <summary>A <c>w:noBreakHyphen</c> element (ECMA-376 §17.3.3.18) — a hyphen that never breaks a line.</summary>
    internal TextRun? ReadNoBreakHyphen()
    {
        TextRun? result = null;
        // Unlike w:t, a hyphen has no length to test, so the only checks are field filtering and
        // Vanish.
        if (!_fieldReader.ShouldEmitResultContent())
        {
            _fieldReader.CaptureDeferredResultProperties(_properties);
        }
        else if (!_properties.Vanish)
        {
            result = new TextRun("-", RunPropertyResolver.ResultProperties(_fieldReader, _properties)) { IsNoBreakHyphen = true, SourcePath = $"{_sourcePath}/noBreakHyphen[{_index}]" };
            _fieldReader.NoteResultText();
        }
        _index++;
        return result;
    }

    /// <summary>A <c>w:sym</c> element (ECMA-376 §17.3.3.30): its character in the symbol's own font, or null when filtered or unparsable.</summary>
    internal TextRun? ReadSymbol(SymbolChar symbol)
    {
        TextRun? result = null;
        // ECMA-376 §17.3.3.30: the glyph comes from the symbol's font, which therefore applies to
        // every script slot of the run.
        RunProperties effectiveProperties = symbol.Font?.Value is { Length: > 0 } f
            ? _properties with { FontFamily = f, EastAsianFontFamily = f, ComplexScriptFontFamily = f, FontHint = FontHint.Default }
            : _properties;
        // Deferred properties carry the symbol's font, so a result that picks them up renders in
        // that font too.
        if (!_fieldReader.ShouldEmitResultContent())
        {
            _fieldReader.CaptureDeferredResultProperties(effectiveProperties);
        }
        else if (!_properties.Vanish)
        {
            // An unparsable or absent char value yields no run, yet the index below still
            // advances.
            var glyph = RunTokenMap.ParseSymbolChar(symbol.Char?.InnerText);
            if (glyph is not null)
            {
                result = new TextRun(glyph, RunPropertyResolver.ResultProperties(_fieldReader, effectiveProperties)) { SourcePath = $"{_sourcePath}/sym[{_index}]" };
                _fieldReader.NoteResultText();
            }
        }
        // Incremented on every path, including filtered, hidden or unparsable symbols.
        _index++;
        return result;
    }

}
