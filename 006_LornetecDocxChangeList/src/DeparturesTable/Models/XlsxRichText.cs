using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// A run of plain text with its effective Word formatting (bold / strikethrough / underline
/// and an optional explicit colour), ready to be painted into an XLSX cell.
/// Purely passive data, so it lives in the Model layer (no rendering references).
/// Equality / hashing use the record's structural semantics (every constructor parameter is
/// part of its identity).
/// </summary>
public sealed record XlsxTextRun(
    string Text,
    bool IsBold,
    bool IsStrikethrough,
    bool IsUnderline,
    System.Drawing.Color? Color)
{
    /// <summary>Unstyled text — inherits the cell's base font and default colour.</summary>
    public static readonly XlsxTextRun Default = new(string.Empty, false, false, false, null);

    /// <summary>True when nothing differs from the base font / default colour.</summary>
    public bool IsDefault => !IsBold && !IsStrikethrough && !IsUnderline && Color == null;
}

/// <summary>
/// The content of one changelist cell: the full visible text plus its formatted runs.
/// Runs may be empty.
/// </summary>
public sealed record XlsxRichText(string Text, IReadOnlyList<XlsxTextRun> Runs)
{
    /// <summary>An empty cell value.</summary>
    public static readonly XlsxRichText Empty = new(string.Empty, Array.Empty<XlsxTextRun>());

    /// <summary>Unstyled single-run text.</summary>
    public static XlsxRichText Plain(string text)
        => text.Length == 0 ? Empty : new(text, new[] { XlsxTextRun.Default with { Text = text } });

    /// <summary>
    /// Joins several non-empty rich texts with a plain <paramref name="separator"/>
    /// while keeping each part's styling.
    /// </summary>
    public static XlsxRichText Join(string separator, IEnumerable<XlsxRichText> parts)
    {
        List<XlsxTextRun> runs = new();
        // Parts with empty Text are skipped, so no separator is doubled: joining "a", "" and "b"
        // with "; " gives "a; b".
        foreach (XlsxRichText part in parts.Where(p => p.Text.Length > 0))
        {
            // A separator goes only after runs already exist, so it never leads the result; a kept
            // part with no runs leaves no run behind and gets no separator after it.
            if (runs.Count > 0)
                runs.Add(XlsxTextRun.Default with { Text = separator });
            runs.AddRange(part.Runs);
        }

        // Text is rebuilt from the runs rather than from each part's Text, so the result's Text
        // always equals its runs concatenated; a part with no runs adds no text.
        return new(string.Concat(runs.Select(r => r.Text)), runs);
    }
}
