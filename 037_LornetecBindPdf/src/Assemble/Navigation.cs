using System.Text.RegularExpressions;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Links, bookmarks, page labels, watermark and document properties of an assembled output.
///
/// The Index ships with links from its rows to the entries they point at.  Bookmarks
/// follow the request's own order, with each section node taking the page its first
/// entry sits on.  In the bookmark template `{page}` shows the page's printed label,
/// `{id}` the page's id or else the entry's index label, and `{title}` and `{label}`
/// the entry's own values.
/// </summary>
internal static partial class Navigation
{
    /// <summary>
    /// The label part a page starts: a front-matter page without a number counts in
    /// lower-case roman, a label ending in digits splits into its prefix and decimal
    /// number, and any other label is a bare prefix.
    /// </summary>
    private static LabelPart Part(OutputPage page)
    {
        // A front-matter page with no number is numbered in lower-case roman from its own
        // position. For example, index 2 starts at iii.
        if (page.IsFrontMatter && !page.Number.HasValue)
            return new LabelPart("", "/r", page.Index + 1);
        var match = Suffixed().Match(page.Label);
        return match.Success
            ? new LabelPart(
                match.Groups[1].Value, "/D",
                int.Parse(match.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture))
            : new LabelPart(page.Label);
    }

    /// <summary>A page label split into its prefix, numbering style and number.</summary>
    private readonly record struct LabelPart(string Prefix, string? Style = null, int Number = 0);

    /// <summary>
    /// Links each index row whose entry has a first page to that page, and returns
    /// where each link and its page-reference cell sit on the output page.
    /// </summary>
    public static List<IndexLink> AddIndexLinks(
        QPdfDoc doc,
        FrontMatterLayout layout,
        IReadOnlyDictionary<string, int> firstPage,
        Func<int, Affine> shrink)
    {
        var links = new List<IndexLink>();
        foreach (var row in layout.Rows)
        {
            // A row whose entry has no first page gets no link and no returned entry.
            if (!firstPage.TryGetValue(row.EntryId, out var target)) continue;
            var output = doc.GetPage(row.Page);
            // The row's area goes through its page's transform so the link covers the row as it is
            // drawn.
            var placed = row.Area.Transform(shrink(row.Page));
            // The returned coordinates are rounded the same way Reals rounds /Rect, so the two
            // agree.
            double left = Math.Round(placed.X0, 3), bottom = Math.Round(placed.Y0, 3);
            double right = Math.Round(placed.X1, 3), top = Math.Round(placed.Y1, 3);
            var annot = doc.CreateDict();
            annot.ReplaceKey("/Type", doc.CreateName("/Annot"));
            annot.ReplaceKey("/Subtype", doc.CreateName("/Link"));
            annot.ReplaceKey("/Rect", Reals(doc, left, bottom, right, top));
            // A zero border keeps the link invisible.
            annot.ReplaceKey("/Border", Reals(doc, 0, 0, 0));
            annot.ReplaceKey("/Dest", Destination(doc, doc.GetPage(target)));
            AnnotationsOf(doc, output).Add(annot.MakeIndirect());
            var cell = row.PagesCell?.Transform(shrink(row.Page));
            links.Add(new IndexLink(
                row.EntryId,
                row.Page + 1,
                left, bottom, right, top)
            {
                PagesCell = cell is { } c ? new[] { c.X0, c.Y0, c.X1, c.Y1 } : null,
            });
        }
        return links;
    }

    /// <summary>
    /// Turns each prepared document's internal cross-references into clickable links.
    /// </summary>
    /// <returns>
    /// One warning for each mark that could not be resolved; such a mark gets no link.
    /// </returns>
    public static List<LinkWarning> AddDocumentLinks(
        QPdfDoc doc, BundleNumbering numbering, Func<int, Affine> shrink)
    {
        var warnings = new List<LinkWarning>();
        // Only prepared entries that have a first page can be link targets. ToDictionary throws on
        // a duplicate entry id.
        var firstPage = numbering.Entries
            .Where(e => e.FirstPage is not null && e.Flat.Entry.Content is EntryContent.Prepared)
            .ToDictionary(e => e.Flat.Entry.Id, e => e.FirstPage!.Value);
        foreach (var output in numbering.Entries)
        {
            if (output.Flat.Entry.Content is not EntryContent.Prepared content) continue;
            // Entries with no marks, or with no page in the output, are skipped.
            if (content.Links is not { Count: > 0 } links || output.FirstPage is not { } insert) continue;
            foreach (var mark in content.Links)
            {
                // content.Pages maps each copied page to its source page number, and null means
                // the pages are copied one to one. A source page can be copied more than once, so
                // its link is repeated on every copy. For example, with Pages [3,5,3] a mark on
                // page 3 lands on indices 0 and 2.
                var pages = Enumerable.Range(0, output.Flat.PageCount)
                    .Where(i => (content.Pages is null ? i + 1 : content.Pages[i]) == mark.Page).ToList();
                // A mark on a page that was not copied is dropped without a warning.
                if (pages.Count == 0) continue;
                var rect = Extent.Of(mark.Rect);
                var unresolved = mark.Unresolved(
                    content.Redactions.GetValueOrDefault(mark.Page), firstPage.ContainsKey);
                if (unresolved is not null)
                {
                    warnings.Add(new LinkWarning(output.Flat.Entry.Id, mark.Page, mark.Target, unresolved));
                    continue;
                }
                foreach (int index in pages)
                {
                    // Each copy is placed through the transform of its own output page.
                    var placed = rect.Transform(shrink(insert + index));
                    var annot = doc.CreateDict();
                    annot.ReplaceKey("/Type", doc.CreateName("/Annot"));
                    annot.ReplaceKey("/Subtype", doc.CreateName("/Link"));
                    annot.ReplaceKey("/Rect", Reals(doc,
                        placed.X0, placed.Y0, placed.X1, placed.Y1));
                    annot.ReplaceKey("/Border", Reals(doc, 0, 0, 0));
                    // This lookup throws unless Unresolved returned null only for targets in
                    // firstPage.
                    annot.ReplaceKey("/Dest", Destination(doc, doc.GetPage(firstPage[mark.Target])));
                    AnnotationsOf(doc, doc.GetPage(insert + index)).Add(annot.MakeIndirect());
                }
            }
        }
        return warnings;
    }

    /// <summary>
    /// Gives a copied page its own annotation array, with its own copy of each
    /// annotation, whose page reference is pointed at this page.
    /// </summary>
    public static void OwnAnnotations(QPdfDoc doc, QPdfPage page)
    {
        if (page.Annots is not { } annotations) return;
        var own = doc.CreateArray();
        foreach (var item in annotations.Items)
        {
            // Items that are not dictionaries are kept unchanged.
            if (item is not QPdfDict annotation) { own.Add(item); continue; }
            // The annotation is cloned so that changing /P does not touch an annotation that other
            // copies of the page share.
            var own1 = annotation.Clone();
            if (own1.HasKey("/P"))
                own1.ReplaceKey("/P", page.GetHandle());
            own.Add(own1.MakeIndirect());
        }
        // A new array replaces the old one, so the array shared with the source page is never
        // changed.
        page.GetHandle().ReplaceKey("/Annots", own);
    }

    /// <summary>
    /// Replaces each named destination on a copied page's links, whether held directly
    /// or in a GoTo action, with an explicit one into the output.  Where the page it
    /// names was not copied, the destination or action is dropped rather than left
    /// pointing nowhere.
    /// </summary>
    public static void ResolveNamedDestinations(
        QPdfDoc doc, QPdfPage page, QPdfDoc source,
        IReadOnlyDictionary<QPdfObjectId, int> outputPageOf)
    {
        if (page.Annots is not { } annotations) return;
        foreach (var annotation in annotations.Items.OfType<QPdfDict>())
        {
            // Only string and name destinations are named ones. An explicit array destination is
            // left as it is.
            if (annotation.TryGetValue("/Dest", out var destination)
                && destination is QPdfString or QPdfName)
            {
                var resolved = Resolve(doc, source, destination, outputPageOf);
                if (resolved is not null) annotation.ReplaceKey("/Dest", resolved);
                else annotation.RemoveKey("/Dest");
            }
            // A GoTo action cannot stand without /D, so when its target cannot be resolved the
            // whole action is removed.
            if (annotation.TryGetValue("/A", out QPdfDict? action)
                && action.TryGetValue("/S", out QPdfName? type) && type.Value == "/GoTo"
                && action.TryGetValue("/D", out var target)
                && target is QPdfString or QPdfName)
            {
                var resolved = Resolve(doc, source, target, outputPageOf);
                if (resolved is not null) action.ReplaceKey("/D", resolved);
                else annotation.RemoveKey("/A");
            }
        }
    }

    /// <summary>
    /// A source destination expressed in the output's terms, or nothing where the page
    /// it refers to was not one of those copied.
    /// </summary>
    private static QPdfArray? Resolve(
        QPdfDoc output, QPdfDoc source, QPdfObject destination,
        IReadOnlyDictionary<QPdfObjectId, int> outputPageOf)
    {
        var resolved = QPdfOutlineCopier.ResolveDestination(source, destination);
        // Only destinations whose first element is a page that was copied into the output can be
        // resolved.
        if (resolved is null || resolved.Length == 0
            || resolved[0] is not QPdfDict page
            || !outputPageOf.TryGetValue(page.GetId(), out int outputIndex))
            return null;
        var own = output.CreateArray();
        own.Add(output.GetPage(outputIndex).GetHandle());
        // The other elements are rebuilt inside the output document instead of reusing the
        // source's objects. Any value that is not a name, integer or real becomes null.
        for (int i = 1; i < resolved.Length; i++)
        {
            own.Add(resolved[i] switch
            {
                QPdfName n => output.CreateName(n.Value),
                QPdfInteger n => output.CreateInteger(n.Value),
                QPdfReal n => output.CreateReal(n.AsDouble()),
                _ => output.Null()
            });
        }
        return own;
    }

    /// <summary>
    /// Builds the outline: the cover and index headings where there is front matter,
    /// then the request's sections and entries in order.  A section node opens on the
    /// page of its first entry that has one, an entry on its own first page, and an
    /// entry with source outlines gets copies of them beneath it.
    /// </summary>
    /// <returns>
    /// The titles of the bookmarks added for the front matter and the entries.
    /// </returns>
    public static IReadOnlyList<string> AddBookmarks(
        QPdfDoc doc, AssemblyRequest request, BundleNumbering numbering,
        FrontMatterLayout? frontMatter,
        IReadOnlyDictionary<string, (QPdfDoc PdfDoc, IReadOnlyDictionary<QPdfObjectId, int> PageOf)> sourceOutlines)
    {
        var outline = QPdfOutlineBuilder.ForDocument(doc);
        // Any outline already in the document is removed first.
        outline.ClearAll();
        var bookmarks = new List<string>();
        if (frontMatter is not null && request.FrontMatter is { } request1)
        {
            if (request1.Cover is not null)
            {
                outline.AddChild(request1.Labels.CoverBookmark, 0);
                bookmarks.Add(request1.Labels.CoverBookmark);
            }
            if (request1.Index is not null)
            {
                // The index heading points at the first page after the cover pages.
                outline.AddChild(request1.Labels.IndexHeading, frontMatter.CoverPages);
                bookmarks.Add(request1.Labels.IndexHeading);
            }
        }
        var page = numbering.Entries
            .Where(e => e.FirstPage is not null)
            .ToDictionary(e => e.Flat.Entry.Id, e => e.FirstPage!.Value);
        // Both dictionaries throw if an entry id appears twice.
        var pageLabels = numbering.Entries.ToDictionary(p => p.Flat.Entry.Id);
        foreach (var node in request.Root)
            Add((t, p) => outline.AddChild(t, p), node);
        return bookmarks;

        void Add(Func<string, int?, QPdfOutlineNode> addChild, AssemblyNode node)
        {
            switch (node)
            {
                case AssemblySection section:
                    // The section takes the page of its first entry child that has one. If none
                    // has a page, the node is added with a null page.
                    int? firstPage = (from child in section.Children.OfType<AssemblyEntry>()
                                      let start = page.TryGetValue(child.Id, out int value) ? value : (int?)null
                                      where start is not null
                                      select start).FirstOrDefault();
                    var owner = addChild(section.Title, firstPage);
                    // Only entry children are added below a section; a child of any other node
                    // type gets no bookmark.
                    foreach (var child in section.Children.OfType<AssemblyEntry>())
                        Add((t, p) => owner.AddChild(t, p), child);
                    break;
                // An entry with no first page gets no bookmark, and its source outlines are not
                // copied.
                case AssemblyEntry entry when page.TryGetValue(entry.Id, out int index):
                    string title = BookmarkTitle(request.BookmarkTemplate, entry,
                        numbering.Pages[index], pageLabels[entry.Id].IndexLabel);
                    // The returned text holds "\x1" where the entry's title would be, while the
                    // outline itself shows the real title.
                    string bookmark = BookmarkTitle(request.BookmarkTemplate,
                        entry with { Title = "\x1" },
                        numbering.Pages[index], pageLabels[entry.Id].IndexLabel);
                    // The struck-out suffix needs the front-matter labels, so it is added only
                    // when front matter was requested.
                    if (entry.Mark is IndexMark.Struck && request.FrontMatter is { } labels)
                        { title += $" ({labels.Labels.StruckOut})";
                          bookmark += $" ({labels.Labels.StruckOut})"; }
                    bookmarks.Add(bookmark);
                    var added = addChild(title, index);
                    if (sourceOutlines.TryGetValue(entry.Id, out var source))
                        QPdfOutlineCopier.CopySourceOutlinesUnder(added,
                            source.PdfDoc, source.PageOf);
                    break;
            }
        }
    }

    /// <summary>
    /// The bookmark template with its placeholders filled in.
    /// </summary>
    private static string BookmarkTitle(
        string template, AssemblyEntry entry, OutputPage position, string id)
        => template
            .Replace("{title}", entry.Title, StringComparison.Ordinal)
            .Replace("{page}", position.Label, StringComparison.Ordinal)
            .Replace("{id}", position.Id ?? id, StringComparison.Ordinal)
            .Replace("{label}", entry.Label ?? "", StringComparison.Ordinal);

    /// <summary>
    /// At most nine digits, and the first of them is never zero, so int.Parse cannot overflow and
    /// zeros after the prefix stay in it. For example, "A-012" splits into prefix "A-0" and number
    /// 12, while "Tab 0" matches nothing and becomes a bare prefix.
    /// </summary>
    [GeneratedRegex(@"^(.*?)([1-9][0-9]{0,8})$", RegexOptions.CultureInvariant)]
    private static partial Regex Suffixed();

    /// <summary>
    /// Writes the document's page labels, starting a new range wherever a page's
    /// label does not continue the previous page's numbering.
    /// </summary>
    /// <returns>The number of label ranges written.</returns>
    public static int SetPageLabels(QPdfDoc doc, BundleNumbering numbering)
    {
        var nums = doc.CreateArray();
        LabelPart? previous = null;
        int count = 0;
        foreach (var page in numbering.Pages)
        {
            var current = Part(page);
            // A page continues the open range only if it has the same style, the same prefix and
            // the next number. A bare prefix has no style, so it always starts a new range. For
            // example, "A-1", "A-2", "A-3" make one range, but "A-1" followed by "A-3" makes two.
            if (previous is { } last && last.Style is not null && current.Style == last.Style
                && current.Prefix == last.Prefix && current.Number == last.Number + 1)
            {
                previous = current;
                continue;
            }
            var dict = doc.CreateDict();
            if (current.Style is { } style)
            {
                dict.ReplaceKey("/S", doc.CreateName(style));
                dict.ReplaceKey("/St", doc.CreateInteger(current.Number));
            }
            if (current.Prefix.Length > 0)
                dict.ReplaceKey("/P", doc.CreateString(current.Prefix));
            // Keys in /Nums must rise, so this relies on numbering.Pages being in page-index
            // order.
            nums.Add(doc.CreateInteger(page.Index));
            nums.Add(dict);
            previous = current;
            count++;
        }
        var labels = doc.CreateDict();
        labels.ReplaceKey("/Nums", nums);
        // This replaces any page labels the document already had.
        doc.Root.ReplaceKey("/PageLabels", labels.MakeIndirect());
        return count;
    }

    /// <summary>
    /// Draws the rule's text on each overlay's page, centred, turned through the
    /// rule's angle and set in a translucent grey.
    /// </summary>
    public static void AddWatermark(
        WatermarkRule rule, IReadOnlyList<PageOverlay> overlays)
    {
        var font = StandardFace.Get("Helvetica-Bold");
        double width = font.Measure(rule.Text, rule.SizePt);
        // Degrees are turned into radians. For example, 45 degrees is about 0.785.
        double angle = rule.AngleDegrees * Math.PI / 180.0;
        double cosine = Math.Cos(angle), sine = Math.Sin(angle);
        foreach (var page in overlays)
        {
            // The rotation is applied about the middle of the page's space.
            double x = page.Space.Width / 2, y = page.Space.Height / 2;

            var operators = new System.Text.StringBuilder()
                .Append(PageOverlay.AlphaKey(rule.Opacity)).Append(" gs ")
                .Append(PageOverlay.Matrix(new Affine(cosine, sine, -sine, cosine, x, y))).Append(" cm ")
                .Append("BT ").Append(PageOverlay.FontKey(font.BaseFont)).Append(' ')
                .Append(PageOverlay.Num(rule.SizePt)).Append(" Tf 0.5 g ")
                .Append(PageOverlay.Num(-width / 2)).Append(' ')
                .Append(PageOverlay.Num(-rule.SizePt * 0.35)).Append(" Td ")
                .Append(StandardFace.Encode(rule.Text)).Append(" Tj ET");
            page.Draw(operators.ToString(), [font.BaseFont], rule.Opacity);
        }
    }

    /// <summary>
    /// Stamps the document information dictionary, each property only where one was
    /// given, and the producer, which is this package and not whatever made a document
    /// it came from.
    /// </summary>
    public static void SetProperties(QPdfDoc doc, OutputProperties properties)
    {
        // A new dictionary replaces any existing /Info, so properties that are not written here
        // are dropped.
        var info = doc.CreateDict();
        foreach (var (key, value) in new (string Key, string? Value)[]
        {
            ("/Title", properties.Title), ("/Author", properties.Author),
            ("/Subject", properties.Subject), ("/Keywords", properties.Keywords),
        })
        {
            // A null or empty value leaves its key out instead of writing an empty string.
            if (!string.IsNullOrEmpty(value))
                info.ReplaceKey(key, doc.CreateString(value));
        }
        info.ReplaceKey("/Producer", doc.CreateString("Lornetec Bind"));
        doc.Trailer.ReplaceKey("/Info", info.MakeIndirect());
    }

    /// <summary>
    /// Brings a page's annotation rectangles into its new coordinate space, so that
    /// they keep covering the same content after the page has been transformed.
    /// </summary>
    public static void MoveAnnotations(QPdfDoc doc, QPdfPage page, Affine userTransform)
    {
        if (page.Annots is not { } annotations) return;
        // The same indirect annotation may appear more than once; move it only once.
        var moved = new HashSet<QPdfObjectId>();
        foreach (var annotation in annotations.Items.OfType<QPdfDict>())
        {
            // A direct annotation cannot be shared, so it is always moved.
            if (annotation.IsIndirect() && !moved.Add(annotation.GetId())) continue;
            // An annotation with no four-number /Rect is left as it is.
            if (!annotation.TryGetValue("/Rect", out QPdfArray? rect) || rect.Length != 4)
                continue;
            double x0 = rect[0].ReadNumber(), y0 = rect[1].ReadNumber();
            double x1 = rect[2].ReadNumber(), y1 = rect[3].ReadNumber();
            var moved1 = new Extent(x0, y0, x1, y1).Transform(userTransform);
            annotation.ReplaceKey("/Rect", Reals(doc,
                moved1.X0, moved1.Y0, moved1.X1, moved1.Y1));
        }
    }

    private static QPdfArray AnnotationsOf(QPdfDoc doc, QPdfPage page)
    {
        // The page's existing array is reused; otherwise a new one is attached to the page.
        if (page.Annots is { } existing) return existing;
        var owned = doc.CreateArray();
        page.GetHandle().ReplaceKey("/Annots", owned);
        return owned;
    }

    /// <summary>A destination on the given page that keeps the reader's position.</summary>
    private static QPdfArray Destination(QPdfDoc doc, QPdfPage page)
    {
        var destination = doc.CreateArray();
        destination.Add(page.GetHandle());
        destination.Add(doc.CreateName("/XYZ"));
        // Null left and top keep the reader's current position on the target page.
        destination.Add(doc.Null());
        destination.Add(doc.Null());
        destination.Add(doc.Null()); // keep the reader's zoom
        return destination;
    }

    private static QPdfArray Reals(QPdfDoc doc, params double[] values)
    {
        var array = doc.CreateArray();
        foreach (double value in values)
            array.Add(doc.CreateReal(Math.Round(value, 3)));
        return array;
    }
}
