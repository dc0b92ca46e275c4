using System.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// The document's text as one string, so matching can work across page breaks.
/// </summary>
public sealed class JoinedText
{
    public const char PageSeparator = '\n';

    private readonly DocumentText sourceDocument;
    public DocumentText Document => sourceDocument;

    private readonly string joinedText;
    public string Text => joinedText;

    private readonly int[] pageOf;
    private readonly int[] offsetOf;
    private readonly int[][] joinedOf;
    private readonly Dictionary<int, int> pageIndexes;

    private JoinedText(DocumentText document, string text, int[] pageIndex, int[] offset, int[][] toJoined)
    {
        sourceDocument = document;
        joinedText = text;
        pageOf = pageIndex;
        offsetOf = offset;
        joinedOf = toJoined;
        // Page numbers must be distinct; ToDictionary throws on a duplicate.
        pageIndexes = document.Pages.Select((p, i) => (p.Page, i)).ToDictionary(x => x.Page, x => x.i);
    }

    /// <summary>
    /// Joins the pages into one text, building two maps as it goes: the page and offset of each
    /// character of the joined text, and the joined position of each character of each page.
    /// Whitespace inside a page is kept, but runs of it are collapsed to one space, so that where
    /// the document has been hyphenated across lines the match for the words either side can still
    /// be exact. A space keeps the page and offset of the first whitespace character of its run;
    /// the map of pages to joined positions is kept exact.
    /// A page break becomes one newline, which belongs to no page.
    /// `keepLine`, if given, decides per line whether that line's text is included at all.
    /// </summary>
    public static JoinedText Of(DocumentText document, Func<int, int, bool>? keepLine = null)
    {
        var sb = new StringBuilder();
        var pageOf = new List<int>();
        var offsetIn = new List<int>();

        // The joined position of every original character, -1 where there was a space dropped.
        var toJoined = new int[document.Pages.Count][];

        void Add(char c, int page, int offset)
        {
            sb.Append(c);
            pageOf.Add(page);
            offsetIn.Add(offset);
        }

        for (int p = 0; p < document.Pages.Count; p++)
        {
            // The separator has page and offset -1, so At returns (-1, -1) for it.
            if (p > 0) Add('\n', -1, -1);
            string t = document.Pages[p].Text;
            int[] map = toJoined[p] = new int[t.Length];
            // -1 is left for dropped whitespace and for every character of a line keepLine
            // rejects.
            Array.Fill(map, -1);
            int line = 0;
            bool started = false;                      // a non-space has been seen on this page;
            int pending = -1;                          // ...and the first of a run of spaces.
            for (int i = 0; i < t.Length; i++)
            {
                char c = t[i];
                if (c == '\n') line++;
                // The newline was counted first, so a newline is kept or dropped with the line it
                // opens. Whitespace either side of a skipped line merges into one space.
                if (keepLine != null && !keepLine(p, line)) continue;
                if (char.IsWhiteSpace(c))
                {
                    // pending records the offset of the run's first whitespace, which NewlinesAt
                    // scans from. Whitespace before the page's first kept character is dropped,
                    // and so is trailing whitespace, because nothing flushes pending after the
                    // loop.
                    if (started && pending < 0) pending = i;         // Only the first of a run.
                    continue;
                }
                if (pending >= 0)
                {
                    // Only the first character of a run gets the space's position; the rest of the
                    // run stays -1.
                    map[pending] = sb.Length;
                    Add(' ', p, pending);
                    pending = -1;
                }
                map[i] = sb.Length;
                Add(c, p, i);
                started = true;
            }
        }
        return new JoinedText(document, sb.ToString(), pageOf.ToArray(), offsetIn.ToArray(), toJoined);
    }

    public int Length => Text.Length;

    /// <summary>
    /// The page and offset within that page of a position in the joined text.
    /// </summary>
    public (int Page, int Offset) At(int joined)
        => (pageOf[joined], offsetOf[joined]);

    /// <summary>
    /// The position in the joined text of a character of a page, given the index of that page
    /// within the document (not its page number). A space that was dropped maps to -1. Exact, so
    /// that a range selected on a page gives back exactly that range in the joined text.
    /// </summary>
    public int ToJoined(int pageIndex, int offset)
        => joinedOf[pageIndex][offset];

    /// <summary>
    /// The index within the document of the page with this page number.
    /// </summary>
    public int IndexOfPage(int page)
        => pageIndexes.TryGetValue(page,
                out int index) ? index : throw new ArgumentOutOfRangeException(nameof(page), page,
                                                                                "no such page");

    /// <summary>
    /// The whole of a page, by index within the document (not its page number).
    /// </summary>
    public PageText PageAt(int pageIndex) => Document.Pages[pageIndex];

    /// <summary>
    /// Whether a position in the joined text is a space standing for whitespace on the page with
    /// at least one newline in it: a line break.
    /// </summary>
    public bool IsLineBreak(int joined) => NewlinesAt(joined) > 0;

    /// <summary>
    /// Whether a position in the joined text is a dropped space whose text on the page had at least
    /// one blank line in it: a paragraph break.
    /// </summary>
    public bool IsParagraphBreak(int joined) => NewlinesAt(joined) > 1;

    /// <summary>
    /// Whether a position in the joined text is on a line the document marks as furniture.
    /// </summary>
    public bool IsFurniture(int joined)
    {
        // The page separator and positions outside the text are never furniture.
        if (joined < 0 || joined >= Length || pageOf[joined] < 0) return false;
        // Computed on the first call and reused.
        furnitureLines ??= Furniture.Lines(Document);
        return furnitureLines.Count > 0 && furnitureLines.Contains((pageOf[joined], (lineOf ??= LinesOf())[joined]));
    }

    private HashSet<(int, int)>? furnitureLines;

    private int[]? lineOf;

    private int[] LinesOf()
    {
        int[] lines = new int[Length];
        int page = -1, at = 0, line = 0;
        for (int i = 0; i < Length; i++)
        {
            if (pageOf[i] < 0) { lines[i] = -1; continue; }
            // Lines are counted from each page's start, matching Furniture's numbering.
            if (pageOf[i] != page)      // A page-to-page break is a line boundary too.
            {
                page = pageOf[i];
                at = 0;
                line = 0;
            }
            string t = Document.Pages[page].Text;
            // Offsets rise within a page in joined order, so `at` only moves forward and each
            // page's text is scanned once.
            for (; at < offsetOf[i]; at++)
                if (t[at] == '\n') line++;
            lines[i] = line;
        }
        return lines;
    }

    private int NewlinesAt(int joined)
    {
        // Only a joined space stands for a whitespace run, so any other character has no newlines.
        if (joined < 0 || joined >= Length || Text[joined] != ' ') return 0;
        var (p, at) = At(joined);
        string t = Document.Pages[p].Text;
        int newlines = 0;
        // The scan starts at the run's first whitespace character. "end.\n\nNext" gives 2
        // newlines, a paragraph break.
        for (int i = at; i < t.Length && char.IsWhiteSpace(t[i]); i++)
        {
            if (t[i] == '\n') newlines++;
        }
        return newlines;
    }

    /// <summary>
    /// The positions of the actual characters in a page range, where that page range is
    /// contiguous in the joined text; a dropped space is not returned.
    /// </summary>
    public List<int> NonSpaceIn(TextRange range)
    {
        int pageIndex = IndexOfPage(range.Page);
        var result = new List<int>(range.Length);
        // A range running past either end of the page is clamped to it.
        int end = Math.Min(range.Start + range.Length, joinedOf[pageIndex].Length);
        for (int o = Math.Max(0, range.Start); o < end; o++)
        {
            int j = joinedOf[pageIndex][o];
            // Both dropped characters (-1) and the collapsed spaces are left out.
            if (j >= 0 && Text[j] != ' ') result.Add(j);
        }
        return result;
    }

    /// <summary>
    /// The page range a span of joined positions covers: on the page of its start, from the
    /// start's offset to that of its last character. Meant for a span within one page.
    /// </summary>
    public TextRange RangeOf(int start, int end)
    {
        var (page, offset) = At(start);
        // end is exclusive. A start at offset 10 and a last character at offset 14 give a length
        // of 5.
        int last = At(end - 1).Item2;
        return new TextRange(Document.Pages[page].Page, offset, last + 1 - offset);
    }

    /// <summary>
    /// Collapses runs of whitespace to a single space and trims, so two spellings of the same
    /// line compare as equal.
    /// </summary>
    public static string Collapse(string s)
    {
        var sb = new StringBuilder(s.Length);
        bool gap = false;
        foreach (char c in s)
            if (char.IsWhiteSpace(c)) gap = sb.Length > 0;
            else
            {
                if (gap) sb.Append(' ');
                gap = false;
                sb.Append(c);
            }
        return sb.ToString();
    }
}
