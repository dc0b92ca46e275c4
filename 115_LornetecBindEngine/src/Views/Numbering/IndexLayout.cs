namespace Lornetec.Bind.Engine.Views.Numbering;

using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Types;
using IndexColumn = Lornetec.Bind.Types.IndexColumn;

/// <summary>
/// Measures and paginates the bundle index: its lines, fitted column widths, line heights, and
/// lines per index page.
/// </summary>
internal static class IndexLayout
{
    /// <summary>
    /// Only these columns can ever be reported as empty.
    /// </summary>
    private static readonly IndexColumn[] RosterFitted =
    [
        IndexColumn.Date,
        IndexColumn.Identifier,
        IndexColumn.Note
    ];

    /// <summary>The script classes that set how tall a line of text must be.</summary>
    private enum Script
    {
        Latin,
        Wide,
        Hangul,
        Emoji
    }

    /// <summary>
    /// The font the body renders in, and its size: the normal document style's when the cover is
    /// enabled and that style is set, else the base one.
    /// </summary>
    public static (PdfFont Font, double SizePt, IReadOnlyList<int>? Widths) IndexFont(
        TemplateSettings t) =>
        t.Cover.Enabled && t.Document?.Normal is { } version
            ? (t.Font, version.SizePt, version.Widths)
            : (t.Font, t.BodySizePt, null);

    /// <summary>The template font that matches a PDF font.</summary>
    private static TemplateFont ToTemplateFont(PdfFont font) => font switch
    {
        PdfFont.Helvetica => TemplateFont.Helvetica,
        PdfFont.Times => TemplateFont.Times,
        _ => TemplateFont.Courier
    };

    /// <summary>The advance width of one codepoint in 1/1000 em, from the font in use.</summary>
    public static int GlyphWidth(PdfFont font, int cp, IReadOnlyList<int>? widths = null) =>
        IndexColumns.GlyphWidth(ToTemplateFont(font), cp, widths);

    /// <summary>The script class a codepoint belongs to.</summary>
    private static Script ScriptOf(int cp)
    {
        if (cp >= 0x1F000 || cp is >= 0x2600 and <= 0x27BF) return Script.Emoji;
        if (cp is >= 0x1100 and <= 0x11FF or >= 0x3130 and <= 0x318F or >= 0xAC00 and <= 0xD7AF)
            return Script.Hangul;
        // Emoji and Hangul are tested first, so this catches the rest of U+2000 and up; the en
        // dash and U+2018 to U+201F stay Latin.
        if (cp >= 0x2000 && cp != 0x2013 && cp is < 0x2018 or > 0x201F) return Script.Wide;
        return Script.Latin;
    }

    /// <summary>The line step of a script class, as a multiple of the type size.</summary>
    private static double Leading(Script script) => script switch
    {
        Script.Wide => 1.52,
        Script.Hangul => 2,
        Script.Emoji => 1.55,
        _ => 1.33
    };

    /// <summary>
    /// A text's line step, as a multiple of its type size: the one the tallest script in it needs,
    /// never less than Latin text's.
    /// </summary>
    public static double LineHeight(string text)
    {
        // Starting from the Latin step means empty text still gets a non-zero height.
        var height = Leading(Script.Latin);
        foreach (var rune in text.EnumerateRunes())
            height = Math.Max(height, Leading(ScriptOf(rune.Value)));
        return height;
    }

    /// <summary>
    /// Lines of index per index page. Body page numbers can depend on how many index pages there
    /// are, so the pagination settles that count against itself over a few passes;
    /// <paramref name="coverPages" /> pins the pages ahead of the index.
    /// </summary>
    public static IReadOnlyList<int> LinesPerPage(
        NumberingLibrary library,
        NumberingPack pack,
        BundleSection root,
        IReadOnlyList<NumberingRowDto> rows,
        int? coverPages = null)
    {
        if (!pack.HasIndex) return [];
        var lines = Lines(library, pack, root, ByEntry(rows));
        var page = coverPages ?? pack.CoverPages;
        // The first pass assumes a single index page.
        var body = page + 1;
        var view = LinesPerPage(pack, lines, body);
        // Body page numbers shift with the index's own page count, so this repeats until the count
        // it assumed matches the count it got, or three passes have run. For example, with 2 cover
        // pages the first guess puts the body at page 3; if that yields 2 index pages, the body
        // moves to page 4 and the index is measured again.
        for (var pass = 1; pass < 4 && page + view.Count != body; pass++)
        {
            body = page + view.Count;
            view = LinesPerPage(pack, lines, body);
        }
        return view;
    }

    /// <summary>
    /// Everything the index lines hold, one line of text per index line, so two inputs that
    /// produce the same index give the same key.
    /// </summary>
    public static string LinesKey(
        NumberingLibrary library,
        NumberingPack pack,
        BundleSection root,
        IReadOnlyList<NumberingRowDto> rows) =>
        string.Join('\n', Lines(library, pack, root, ByEntry(rows)));

    /// <summary>
    /// The roster's columns with nothing to print: among the shown columns, those that are empty
    /// on every entry line of the index. <see cref="IndexColumn.Tab" />, <see cref="IndexColumn.MainPage" />,
    /// <see cref="IndexColumn.Pages" /> and <see cref="IndexColumn.Title" /> always print, and so never count here.
    /// </summary>
    public static IReadOnlyList<IndexColumn> EmptyColumns(
        NumberingLibrary library,
        NumberingPack pack,
        BundleSection root,
        IReadOnlyList<NumberingRowDto> rows) => !pack.HasIndex
        ? []
        : Lines(library, pack, root, ByEntry(rows)).Where(line => line.Heading is null).ToList() is [_, ..] lines
            ? [
                .. Columns(pack)
                    .Where(column =>
                        RosterFitted.Contains(column) && lines.All(line => Text(line, column).Length == 0))
            ]
            : [];

    /// <summary>A line's text in one of the columns that can be empty.</summary>
    private static string Text(Line line, IndexColumn column) => column switch
    {
        IndexColumn.Date => line.Date,
        IndexColumn.Identifier => line.Identifier,
        IndexColumn.Note => line.Note,
        _ => ""
    };

    /// <summary>Every entry's roster row by its entry id.</summary>
    private static Dictionary<string, NumberingRowDto> ByEntry(IReadOnlyList<NumberingRowDto> rows)
    {
        Dictionary<string, NumberingRowDto> result = [];
        // When entry ids repeat, the last row wins.
        foreach (var row in rows) result[row.EntryId] = row;
        return result;
    }

    /// <summary>
    /// How many lines a text wraps to at a column width: words break at spaces, and a word wider
    /// than the column breaks between its glyphs.
    /// </summary>
    public static int WrappedLines(string text, double widthPt, double sizePt, PdfFont font,
        bool bold = false, IReadOnlyList<int>? widths = null)
    {
        // The budget is in 1/1000 em, with 2pt taken off the width, 2% slack and 15% more for
        // bold. For example, 100pt at 10pt type gives floor(98 * 1000 / 10.2) = 9607.
        long budget = (long)System.Math.Floor((widthPt - 2) * 1000 /
            (sizePt * 1.02 * (bold ? 1.15 : 1)));
        int space = GlyphWidth(font, ' ', widths), lines = 1;
        long current = 0;
        // Empty text, or text of spaces only, still counts as one line.
        foreach (var word in text.Split(' '))
        {
            var runes = word.EnumerateRunes().Select(r => GlyphWidth(font, r.Value, widths)).ToList();
            int wordWidth = runes.Sum();
            // The first word on a line takes no leading space; a later word fits only if it and
            // one space still fit.
            if (current > 0 && current + space + wordWidth <= budget)
                current += space + wordWidth;
            else
            {
                if (current > 0) { lines++; current = 0; }
                if (wordWidth <= budget)
                    current = wordWidth;
                else
                    foreach (var glyph in runes)
                    {
                        // A glyph wider than the whole budget still goes on a line of its own,
                        // because a break happens only when something is already on the line.
                        if (current > 0 && current + glyph > budget) { lines++; current = 0; }
                        current += glyph;
                    }
            }
        }
        return lines;
    }

    /// <summary>
    /// One text's height in its column: its wrapped lines times its size and line step.
    /// </summary>
    private static double TextLines(string text, double widthPt, double sizePt, PdfFont font,
        IReadOnlyList<int>? widths, bool bold = false) =>
        WrappedLines(text, widthPt, sizePt, font, bold, widths) * sizePt * LineHeight(text);

    /// <summary>A row's height: its tallest cell plus padding, and never under the minimum.</summary>
    private static double LineHeight(IEnumerable<double> heights) =>
        Math.Max(26, 9 + heights.Max());

    /// <summary>
    /// The columns the roster prints, in the order the pack picks them, with the title always
    /// among them.
    /// </summary>
    private static List<IndexColumn> Columns(NumberingPack pack)
    {
        // A column picked twice keeps its first place. Title is kept even when marked hidden.
        List<IndexColumn> columns = [.. pack.Templates.Index.Columns
            .Where(column => column.Shown || column.Column is IndexColumn.Title)
            .Select(column => column.Column)
            .Distinct()];
        if (!columns.Contains(IndexColumn.Title))
            // a template without the title column still prints it, in second place.
            columns.Insert(Math.Min(1, columns.Count), IndexColumn.Title);
        return columns;
    }

    /// <summary>One labeled line of the index, the pagination and the draw to share.</summary>
    private sealed record Line(
        string? Heading,
        string Title = "",
        string Date = "",
        int Pages = 0,
        (string First, string Last)? Ids = default,
        string Tab = "")
    {
        public string Identifier { get; init; } = "";

        public string Note { get; init; } = "";
    }

    /// <summary>
    /// Every line the index prints, in package order: when the index groups by section, each
    /// top-level section's heading line ahead of its first listed entry, then the entries.
    /// </summary>
    private static List<Line> Lines(
        NumberingLibrary library,
        NumberingPack pack,
        BundleSection root,
        Dictionary<string, NumberingRowDto> byEntry)
    {
        List<Line> lines = [];
        var labeled = pack.Templates.Labels;
        var numbered = pack.ChangePolicy.Numbering == ChangePolicyNumbering.SectionedNumbering;
        var grouped = pack.Templates.Index.GroupBySection;
        BundleSection? pending = null;
        var (tabs, sections) = TabsOf(root, byEntry, pack.ChangePolicy);
        void Visit(BundleNode node, BundleSection? top)
        {
            if (node is BundleSection group)
            {
                foreach (var child in group.Children)
                    Visit(child, top ?? (ReferenceEquals(group, root) ? null : group));
                return;
            }
            var entry = (BundleEntry)node;
            RemovalKind? removed = entry.State == EntryState.Removed
                ? entry.RemovalKind ?? RemovalKind.Deleted
                : null;
            // Excluded and deleted entries leave no line. A removed entry with no kind counts as
            // deleted.
            if (entry.State == EntryState.Excluded || removed == RemovalKind.Deleted) return;
            // The heading goes in once, before the first listed entry of its top-level section; a
            // section with no listed entries gets none.
            if (grouped && top is not null && !ReferenceEquals(top, pending))
            {
                pending = top;
                lines.Add(new(sections.GetValueOrDefault(top.Id) + " " + top.Title, "", "", 0, null));
            }
            var row = byEntry.GetValueOrDefault(entry.Id);
            var excluded = removed == RemovalKind.Withdrawn;
            // A withdrawn entry keeps its line but shows 0 pages, so it gets no page range.
            var count = excluded ? 0 : row?.PageCount ?? 0;
            // The roster label splits on an en dash. For example, "A1–A5" gives A1 to A5, and a
            // label with no dash gives the same value for both ends.
            var labels = (row?.Label ?? "").Split("–");
            var start = labels[0];
            var last = labels.Length > 1 ? labels[1] : labels[0];
            var title = row?.Title ?? "";
            string heading = excluded
                ? title + " (" + labeled.Withdrawn + ")"
                : removed == RemovalKind.Replacement
                    && pack.Templates.Index.StruckOut == TemplateSettingsIndexStruckOut.Marked
                    ? title + " (" + labeled.StruckOut + ")"
                    : title;
            var date = IndexDates.Format(library.Find(entry.DocumentId)?.Date, IndexDates.Of(pack.Templates.Index.DateFormat));
            var pageCount = count;
            // Labelled ranges apply only under sectioned numbering, for entries with pages and a
            // first label; the rest get computed ranges.
            var labeledMain = numbered && count > 0 && start.Length > 0
                ? (First: start, Last: last)
                : ((string First, string Last)?)null;
            var id = tabs.GetValueOrDefault(entry.Id, "");
            var note = entry.Note;
            Line next = new(null, heading, date, pageCount, labeledMain, id)
            {
                Identifier = numbered ? row?.Label ?? "" : "",
                Note = note is { PrintOnIndex: true } ? note.Text : ""
            };
            lines.Add(next);
        }
        Visit(root, null);
        return lines;
    }

    /// <summary>Every numbered entry's tab, and each section's tab-and-number label.</summary>
    internal static (Dictionary<string, string> Tabs, Dictionary<string, string> Sections) TabsOf(
        BundleSection root,
        IReadOnlyDictionary<string, NumberingRowDto> rows,
        ChangePolicy policy)
    {
        Dictionary<string, string> tabs = new(StringComparer.Ordinal);
        Dictionary<string, string> sections = new(StringComparer.Ordinal);
        var tab = 0;
        // Sections are numbered by their position among all root children. Loose entries advance
        // the tab even when they take none, so a heading row between two entries makes their tabs
        // 1 and 3.
        for (var i = 0; i < root.Children.Count; i++)
            switch (root.Children[i])
            {
                case BundleSection group:
                    var prefix = sections[group.Id] = ViewTree.SectionNumber(i + 1, policy);
                    var inner = 0;
                    foreach (var child in group.Children.OfType<BundleEntry>()
                                 .Where(MatchesMask))
                        tabs[child.Id] = prefix + Number(++inner);
                    break;

                case BundleEntry entry:
                    tab++;
                    if (MatchesMask(entry))
                        tabs[entry.Id] = Number(tab);
                    break;
            }
        return (tabs, sections);

        /// <returns>The entry has a roster row that is neither a heading nor a note, so it takes a tab.</returns>
        bool MatchesMask(BundleEntry entry) => rows.TryGetValue(entry.Id, out var row)
            && row.Status is not (NumberingRowStatus.Heading or NumberingRowStatus.Note);
    }

    /// <summary>
    /// Lines per index page for these lines, when the body starts at <paramref name="firstPage" />:
    /// page ranges are filled in, columns fitted to their text, and each row measured; the first
    /// page also holds the heading block.
    /// </summary>
    private static List<int> LinesPerPage(NumberingPack pack, List<Line> lines, int firstPage)
    {
        var templates = pack.Templates;
        // Every paper size other than Letter is measured as A4.
        var (pageWidth, pageHeight) = pack.Paper != PaperPolicySize.Letter
            ? (595.28, 841.89)
            : (612d, 792d);
        var (font, sizePt, widths) = IndexFont(templates);
        var columns = Columns(pack);
        // Page width less 128pt of margin, in twips. For example, A4 gives (595.28 - 128) * 20 =
        // 9345.6, truncated to 9345.
        var twips = (int)Math.Truncate((pageWidth - 128) * 20);
        var separator = templates.Labels.PageRangeSeparator switch
        {
            TemplateSettingsLabelsPageRangeSeparator.To => " to ",
            TemplateSettingsLabelsPageRangeSeparator.Hyphen => "-",
            _ => "–"
        };
        // When numbering does not start at the first page, ranges count from 0, so the first entry
        // begins at page 1.
        var page = pack.ChangePolicy.NumberingStart == ChangePolicyNumberingStart.FirstPage ? firstPage : 0;
        List<string> pages = [];
        foreach (var line in lines)
        {
            var text = "";
            if (line.Heading is null && line.Pages > 0)
            {
                // Ranges run on from the previous entry. For example, page 4 and 3 pages give 5 to
                // 7, and one page gives a single number.
                var (first, last) = line.Ids ?? (Number(page + 1), Number(page + line.Pages));
                text = first == last ? first : first + separator + last;
                // The counter moves on even when the entry brings its own labels, so later
                // computed ranges stay aligned.
                page += line.Pages;
            }
            pages.Add(text);
        }
        var entries = Enumerable.Range(0, lines.Count).Where(i => lines[i].Heading is null).ToList();
        int[] fitted = IndexColumns.Widths(
            [
                .. columns.Select(column => column is IndexColumn.Title
                    ? (double?)null
                    : entries.Select(i => Need(Cell(column, i))).Append(Need(Label(column), true)).Max())
            ],
            twips);
        List<double> heights = [];
        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            heights.Add(line.Heading is not null
                ? LineHeight([TextLines(line.Heading, twips / 20d, sizePt, font, widths, true)])
                : LineHeight(columns.Select(column => Height(column, Cell(column, i)))));
        }
        var header = LineHeight(columns.Select(column => Height(column, Label(column), true)));
        var usable = pageHeight - 128;
        var room = usable - 4 * templates.HeadingSizePt - header;
        List<int> perPage = [];
        var count = 0;
        var filled = 0d;
        foreach (var height in heights)
        {
            // The count > 0 test puts at least one line on every page, even a row taller than the
            // room.
            if (count > 0 && filled + height > room)
            {
                perPage.Add(count);
                count = 0;
                filled = 0;
                // Later pages lose only 2pt and the column header; the first page also gives up
                // four heading sizes to the heading block.
                room = usable - 2 - header;
            }
            count++;
            filled += height;
        }
        // With no lines this still reports one page holding 0 lines.
        perPage.Add(count);
        return perPage;

        string Cell(IndexColumn column, int i) => column switch
        {
            IndexColumn.Pages => pages[i],
            IndexColumn.Title => lines[i].Title,
            IndexColumn.Date => lines[i].Date,
            IndexColumn.Tab => lines[i].Tab,
            IndexColumn.Identifier => lines[i].Identifier,
            IndexColumn.Note => lines[i].Note,
            _ => ""
        };

        string Label(IndexColumn column) => column switch
        {
            IndexColumn.Tab => templates.Labels.Columns.Tab,
            IndexColumn.Title => templates.Labels.Columns.Title,
            IndexColumn.Date => templates.Labels.Columns.Date,
            IndexColumn.Pages => templates.Labels.Columns.Pages,
            IndexColumn.Identifier => templates.Labels.Columns.Identifier ?? "",
            IndexColumn.Note => templates.Labels.Columns.Note ?? "",
            _ => templates.Labels.Columns.MainPage ?? ""
        };

        double Need(string text, bool bold = false) =>
            IndexColumns.Need(text, ToTemplateFont(font), sizePt, bold, widths);

        // The fitted widths are in twips; dividing by 20 gives points.
        double Width(IndexColumn column) => fitted[columns.IndexOf(column)] / 20d;

        double Height(IndexColumn column, string text, bool bold = false) =>
            TextLines(text, Width(column), sizePt, font, widths, bold);
    }

    /// <summary>A number as invariant text.</summary>
    private static string Number(int n) => n.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
