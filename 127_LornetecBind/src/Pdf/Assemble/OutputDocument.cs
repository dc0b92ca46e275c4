using System.Globalization;
using System.Text;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>One document's place in the assembled rendering.</summary>
/// <param name="EntryId">The stable id this entry came from.</param>
/// <param name="Title">The title to display.</param>
/// <param name="Label">The Bates start or page-number label to display.</param>
/// <param name="FirstPage">The 1-based page where this document begins.</param>
/// <param name="PageCount">How many pages this document contributes.</param>
/// <remarks>The start page (<paramref name="FirstPage"/>) is in the output PDF, while
/// <paramref name="Label"/> is used in <c>[output.parts]</c> patterns under the name <c>{id}</c>.</remarks>
public sealed record OutputDocument(string EntryId, string Title, string Label, int FirstPage, int PageCount);

/// <summary>Assembles the per-document cuts of a run's rendering described in the manifest by
/// <c>[output.parts]</c>, and the Documents load file for a deliverable.</summary>
public static class OutputParts
{
    /// <summary>One file per runnable document, in output order, preceded by an index part when
    /// there are front-matter pages. <paramref name="pattern"/> names them: <c>{title}</c> the
    /// entry's title, <c>{id}</c> the entry's label, <c>{nn}</c> the two-digit sequence number.
    /// Each placeholder is replaced at its first occurrence.</summary>
    public static IReadOnlyList<OutputPart> PerDocument(
        int frontMatterPages, IReadOnlyList<OutputDocument> documents, string pattern)
    {
        List<OutputPart> parts = [];
        // The index part covers pages 1 through frontMatterPages.
        parts.AddRange(frontMatterPages > 0
            ? [new OutputPart("00_Index.pdf", [new PageRun(1, frontMatterPages)])]
            : Array.Empty<OutputPart>());
        // Substitution runs {nn}, then {title}, then {id}, so a title that itself contains "{id}"
        // (with no earlier {id}) gets the label put there. Numbering starts at 01 whether or not
        // 00_Index precedes, and D2 pads only to two digits: 7 gives "07", 100 gives "100".
        parts.AddRange(documents.Select((d, i) => new OutputPart(
                $"{Sanitise(Sanitise(Sanitise(pattern, "{nn}", (i + 1).ToString("D2", CultureInfo.InvariantCulture)), "{title}", d.Title), "{id}", d.Label)}.pdf",
                [new PageRun(d.FirstPage, d.FirstPage + d.PageCount - 1)], d.EntryId)));
        return parts;
    }

    /// <summary>A configured part covering the build entries (by id) for which a document has
    /// been rendered, in document order, their pages as runs (consecutive stretches merged).
    /// Entries not yet rendered are skipped. Null if none of them is.</summary>
    public static OutputPart? Of(
        IReadOnlyList<OutputDocument> documents, IReadOnlySet<string> entryIds, string name)
    {
        List<PageRun> runs = [];
        foreach (var d in documents.Where(d => entryIds.Contains(d.EntryId)))
        {
            // Only a document starting right after the previous run is merged: a run ending at 7
            // followed by a document at page 8 with 3 pages becomes one run ending at 10. A gap or
            // a backward step starts a new run.
            if (runs.Count > 0 && runs[^1].Last == d.FirstPage - 1)
                runs[^1] = runs[^1] with { Last = d.FirstPage + d.PageCount - 1 };
            else
                runs.Add(new PageRun(d.FirstPage, d.FirstPage + d.PageCount - 1));
        }
        return runs.Count > 0 ? new OutputPart(name, runs) : null;
    }

    /// <summary>A load file: UTF-8 with a byte-order mark, fields separated by U+0014,
    /// wrapped in U+00FE, rows CRLF-terminated. The columns are the Bates range, the page
    /// count and the file name. <paramref name="files"/> pairs each document with the name it
    /// was written under, in the order written; parts without an entry id are skipped.</summary>
    /// <remarks>The Bates range comes from the document's label, split on an en dash; the page
    /// count from the written part.</remarks>
    public static byte[] LoadFile(IReadOnlyList<OutputDocument> documents, IEnumerable<OutputPart> files)
    {
        // Duplicate entry ids throw here.
        Dictionary<string, OutputDocument> byId = documents.ToDictionary(d => d.EntryId, StringComparer.Ordinal);
        StringBuilder csv = new();
        Append(csv, "BEGBATES", "ENDBATES", "PAGECOUNT", "FILENAME");
        foreach (var p in files.Where(p => p.EntryId is not null))
        {
            // A label with no en dash yields one element, so the begin and end Bates are the same.
            // An entry id absent from documents throws KeyNotFoundException.
            string[] range = byId[p.EntryId!].Label.Split('–');
            Append(csv, range[0], range[^1], p.Pages.ToString(CultureInfo.InvariantCulture), p.Name);
        }
        // GetBytes emits no byte-order mark, so the preamble is copied in front by hand.
        byte[] preamble = Encoding.UTF8.GetPreamble();
        byte[] utf8 = Encoding.UTF8.GetBytes(csv.ToString());
        byte[] result = new byte[preamble.Length + utf8.Length];
        int offset = 0;
        preamble.CopyTo(result, offset); offset += preamble.Length;
        utf8.CopyTo(result, offset); offset += utf8.Length;
        return result;
    }

    /// <summary>Reads a load file written by <see cref="LoadFile"/> back into its rows (header
    /// first), for verification: U+FEFF then U+0014-separated fields wrapped in U+00FE, rows CRLF.</summary>
    public static IReadOnlyList<string[]> ReadLoadFile(byte[] bytes)
    {
        List<string[]> rows = [];
        // RemoveEmptyEntries drops the empty tail after the final CRLF.
        rows.AddRange(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF').Split("\r\n", StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Split('\u0014').Select(f => f.Trim('þ')).ToArray()));
        return rows;
    }

    private static void Append(StringBuilder csv, params string[] fields) =>
        csv.Append(string.Join('\u0014', fields.Select(f => $"{'þ'}{f}{'þ'}"))).Append("\r\n");

    private static string Sanitise(string s, string from, string to)
    {
        int i = s.IndexOf(from, StringComparison.Ordinal);
        return i < 0 ? s : string.Concat(s.AsSpan(0, i), to, s.AsSpan(i + from.Length));
    }
}
