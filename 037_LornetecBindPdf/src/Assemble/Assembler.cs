/*
 * Builds one bundled PDF from a request's tree of entries. It flattens the tree, counting each
 * entry's pages, and settles the front matter layout against the numbering. It then merges front
 * matter, selected source pages and generated text pages into one qpdf document in numbering
 * order. Each page gets an overlay carrying stamps, redaction boxes and an optional watermark, and
 * links, bookmarks, labels and properties are added before a scratch assembly.pdf is saved,
 * optionally verified, and copied or re-saved with protection to the output. A shared Place tracks
 * the current step and entry, so a failure is rethrown as an AssemblyException naming where it
 * happened.
 */
using System.Diagnostics;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Geometry;
using static Lornetec.Bind.Pdf.Assemble.AssemblyException;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Assembly: qpdf structural merge into one assembly.pdf in the work directory, pages in the bundle numbering's order (front
/// matter first, then each entry's selected pages, placeholder, slip sheet and struck-out pages), stamped, boxed over redactions,
/// linked, bookmarked and labelled, verified when asked, then written to the output - protected when the request says so.
/// </summary>
public static class Assembler
{
    /// <summary>The most front matter layouts tried for the numbering to settle.</summary>
    public const int MaxLayoutPasses = 4;

    /// <summary>The top level steps in order, each one reported as progress.</summary>
    public const int Steps = 10;

    /// <summary>One step is this many of the 0-1000 progress range.</summary>
    internal const int StepScale = 100;

    /// <summary>
    /// The step calls are open, frontMatter, pageSequence, stamps, boxes, overlay, navigation,
    /// save, verify and write, ten in all, so progress reaches 1000 of 1000 at the end; the finally
    /// blocks release every opened document and the scratch file on success and on failure.
    /// </summary>
    public static AssemblyResult Run(AssemblyRequest request, CompiledQuery appliedTerms, Stream output, string workDir,
                                     CancellationToken ct, Action<int,int>? progress = null)
    {
        var stepTimes = new List<(string Step, TimeSpan Elapsed)>();
        var timer = Stopwatch.StartNew();
        // Source documents opened while counting pages, keyed by path, reused for merging and
        // disposed in the outer finally.
        var pageCounts = new Dictionary<string, QPdfDoc>(StringComparer.Ordinal);
        // Mutated as work proceeds so the catch can report the step and entry that failed.
        var place = new AssemblyException.Place();
        FrontMatterLayout? frontMatter = null;
        QPdfDoc? spill = null;
        string? merged = null;

        // Records the time since the previous step and reports progress as steps done times 100;
        // after the third step this reports 300 of 1000.
        void step(string name)
        {
            stepTimes.Add((name, timer.Elapsed));
            timer.Restart();
            progress?.Invoke(stepTimes.Count * StepScale, 1000);
        }

        try
        {
            // Setting EntryId before counting attributes a failure to open or read a source to
            // that entry.
            var flat = BundleNumbering.Flatten(request.Root, entry => {
                place.EntryId = entry.Id;
                return pageCount(entry, pageCounts);
            });
            place.EntryId = null;
            step("open");
            // Maps the front matter's fraction into the band after the steps done: with one step
            // done, f = 0.5 gives 100 + 49 = 149, and the factor 99 keeps it below the next step's
            // 200.
            var (layout, numbering, passes) = renderFrontMatterSettled(request, flat, workDir, ct,
                progress is null ? null : f => progress(stepTimes.Count * StepScale + (int)(f * 99), 1000));
            frontMatter = layout;
            step("frontMatter");
            // Disposed by the inner finally even when a later step throws.
            var assembled = QPdfDoc.CreateEmpty();
            try
            {
                // Text extents of generated pages, keyed by their 0-based output index, so stamp
                // layout can avoid the centred text.
                var sourceExtents = new Dictionary<int, IReadOnlyList<Extent>>();
                // Per entry id, its source document and the map from source page object id to
                // output index, used for bookmarks.
                var outputIds = new Dictionary<string, (QPdfDoc, IReadOnlyDictionary<QPdfObjectId, int>)>();
                // (path, 1-based source page) pairs already appended once.
                var rendered = new HashSet<(string, int)>();
                if (frontMatter is not null)
                {
                    spill = QPdfDoc.Load(new FilePath(frontMatter.PdfPath));
                    assembled.AppendPagesFrom(spill);
                }

                // Entries come in numbering order, so each append lands at the output index the
                // numbering gave it.
                foreach (var placement in numbering.Entries)
                {
                    ct.ThrowIfCancellationRequested();
                    place.EntryId = placement.Flat.Entry.Id;
                    switch (placement.Flat.Entry.Content)
                    {
                        case EntryContent.Prepared ready:
                            var doc = pageCounts[ready.Path];
                            // a sequence is 1-based positions in the source's page order, which may repeat and reorder; a page
                            // named twice keeps its first output position in the id map
                            var sequence = pageSequence(ready, doc).ToList();
                            var proxyIdByPage = new Dictionary<QPdfObjectId, int>();
                            for (int k = 0; k < sequence.Count; k++)
                                proxyIdByPage.TryAdd(doc.GetPage(sequence[k] - 1).GetHandle().GetId(), placement.FirstPage!.Value + k);
                            // Positions are converted to 0-based page indices for the append.
                            assembled.AppendPagesFrom(doc, sequence.Select(n => n - 1));
                            for (var i = 0; i < sequence.Count; i++)
                            {
                                var page = assembled.GetPage(placement.FirstPage!.Value + i);
                                // the same source page named again gets annotations of its own
                                if (!rendered.Add((ready.Path, sequence[i]))) Navigation.OwnAnnotations(assembled, page);
                                // Named destinations are resolved through the id map so links
                                // point at the output copies of the pages.
                                Navigation.ResolveNamedDestinations(assembled, page, doc, proxyIdByPage);
                            }
                            outputIds[placement.Flat.Entry.Id] = (doc, proxyIdByPage);
                            break;
                        case EntryContent.Placeholder holding:
                            // a placeholder stands one page where its pages would
                            sourceExtents[assembled.PageCount] = [placeholderPage(assembled, request.Paper, placeIndent(holding.Text, holding.PageOf, numbering))];
                            break;
                        case EntryContent.SlipSheet slip:
                            // Every page of the slip sheet carries the same text; zero pages adds
                            // nothing.
                            for (int j = 0; j < slip.Pages; j++)
                                sourceExtents[assembled.PageCount] = [placeholderPage(assembled, request.Paper, slip.Text)];
                            break;
                        case EntryContent.StruckOut struck:
                            // The label is resolved once, before the loop, and throws if the named
                            // entry outputs no page.
                            var label = placeIndent(struck.Text, struck.PageOf, numbering);
                            for (int j = 0; j < struck.Pages; j++)
                                sourceExtents[assembled.PageCount] = [placeholderPage(assembled, request.Paper, label)];
                            break;
                    }
                }
                place.EntryId = null;
                // the merge's pages and the numbering's pages are the same sequence by construction
                if (assembled.PageCount != numbering.Pages.Count)
                    throw new InvalidOperationException($"assembled {assembled.PageCount} pages, numbered {numbering.Pages.Count}");
                step("pageSequence");
                var stamps = new List<PlacedStamp>();
                var warnings = new List<StampWarning>();
                List<PageOverlay> overlays;
                // Disposed in the finally whether or not stamping succeeds.
                ContentExtents extents = new();
                try
                {
                    place.Step = "stamp";
                    // Tells stamp layout what each page already holds: generated pages give their
                    // noted text extent, front matter pages give extents from the front matter PDF
                    // at page index + 1, and prepared pages give the source page's extents plus
                    // its redaction areas in display space, with the fill operator "0 g" for
                    // non-prepared pages.
                    overlays = stampPages(assembled, numbering, request, page => {
                        place.EntryId = page.Entry?.Entry.Id;
                        if (sourceExtents.TryGetValue(page.Index, out var noted)) return new PageContent(noted, [], "0 g");
                        if (page.IsFrontMatter)
                            return new PageContent(frontMatter is null ? [] : extents.Of(frontMatter.PdfPath, page.Index + 1), [], "0 g");
                        var (path, n, redaction) = sourcePage(page);
                        var space = DisplaySpace.Of(assembled.GetPage(page.Index));
                        var extracted = extents.Of(path, n);
                        // Redaction areas are in the source page's space and are transformed into
                        // the page's display space so they line up with the stamp layout.
                        IReadOnlyList<Extent> areas = [.. (redaction?.Areas ?? []).Select(r => Extent.Of(r).Transform(space.ToDisplay))];
                        var pattern = RedactionBoxes.Colour(request.Box.LabelColour);
                        // A whole-page redaction covers the full display width and height.
                        return new PageContent(extracted, areas, pattern,
                                               redaction?.WholePage == true ? new Extent(0, 0, space.Width, space.Height) : null);
                    }, stamps, warnings);
                    // Step moves back to "assemble" only after stamping returns, so a stamping
                    // failure is reported as "stamp".
                    place.Step = "assemble";
                    place.EntryId = null;
                }
                finally
                {
                    extents.Dispose();
                }

                step("stamps");
                // Redaction boxes are drawn in a second pass over prepared pages, using each
                // overlay's display space and the page's visible box; a null ops result leaves the
                // overlay unchanged.
                foreach (var page in numbering.Pages.Where(p => p.Entry?.Entry.Content is EntryContent.Prepared))
                {
                    place.EntryId = page.Entry!.Entry.Id;
                    var source = sourcePage(page).Redaction;
                    if (source is null) continue;
                    var visible = assembled.GetPage(page.Index).VisibleBox;
                    var ops = RedactionBoxes.Ops(source, overlays[page.Index].Space, new Extent(visible.MinX, visible.MinY, visible.MaxX, visible.MaxY), request.Box, request.ReasonLabels);
                    if (ops is not null) overlays[page.Index].DrawBoxes(ops);
                }
                place.EntryId = null;
                step("boxes");
                drawOverlays(assembled, overlays, request.Watermark);
                step("overlay");
                // The 0-based first output page of each entry that carries an index label, keyed
                // by entry id.
                var entryForPage = numbering.Entries.Where(e => e.IndexLabel is not null).ToDictionary(e => e.Flat.Entry.Id, e => e.FirstPage!.Value);
                // Index links exist only with front matter; on a shrunk page the transform maps
                // link rectangles through the shrink matrix in user space, otherwise identity.
                IReadOnlyList<IndexLink> indexLinks = frontMatter is null ? [] : Navigation.AddIndexLinks(assembled, frontMatter, entryForPage, page => {
                    var o = overlays[page];
                    return o.Shrink is { } k ? o.Space.InUserSpace(k) : Affine.Identity;
                });
                var docLinks = Navigation.AddDocumentLinks(assembled, numbering, page => {
                    var o = overlays[page];
                    return o.Shrink is { } k ? o.Space.InUserSpace(k) : Affine.Identity;
                });
                var bookmarkTitles = Navigation.AddBookmarks(assembled, request, numbering, frontMatter, outputIds);
                var labelled = Navigation.SetPageLabels(assembled, numbering);
                Navigation.SetProperties(assembled, request.Properties);
                // Each returned record is added as an imageMetadata finding after verification.
                var unsafeImages = ImageMetadata.StripFromOutput(assembled);
                step("navigation");
                // Set before the file is created so the outer finally deletes it even if saving
                // fails.
                merged = Path.Combine(workDir, "assembly.pdf");
                using (var assembledFile = File.Create(merged))
                    assembled.Save(assembledFile, true, new QpdfSaveEncryption.Decrypt(), true);
                step("save");
                // First pages are reported 1-based, and null for entries that output no page.
                var placements = numbering.Entries.Select(e => new EntryPlacement(e.Flat.Entry.Id,
                                                                                  e.FirstPage is { } first ? first + 1 : null,
                                                                                  e.Flat.PageCount,
                                                                                  e.IndexLabel)).ToList();
                // Describes each output page 1-based, with its shrink matrix as six numbers [a b c
                // d e f] when shrunk; only prepared pages name a source path and 1-based source
                // page.
                var sources = numbering.Pages.Select(p => {
                    var matrix = overlays[p.Index].Shrink;
                    double[]? cm = matrix is { } mk ? [mk.A, mk.B, mk.C, mk.D, mk.E, mk.F] : null;
                    if (p.Entry?.Entry.Content is EntryContent.Prepared)
                    {
                        var (sourcePath, sourceIndex, _) = sourcePage(p);
                        return new PageSource(p.Index + 1, p.Entry.Entry.Id, sourcePath, sourceIndex, p.Label, cm);
                    }
                    return new PageSource(p.Index + 1, p.Entry?.Entry.Id, null, null, p.Label, cm);
                }).ToList();
                // Verification reads back the scratch file; when not requested an empty
                // verification stands in its place.
                var verification = request.Verify
                    ? AssemblyVerifier.Verify(merged, request, appliedTerms, placements, sources, stamps, indexLinks,
                                              frontMatter?.TitleCells ?? new Dictionary<string, TitleCell>(),
                                              numbering.FrontMatterPages, ct, bookmarkTitles, frontMatter?.PackText)
                    : new AssemblyVerification([]);
                // Image metadata findings are appended whether or not verification ran.
                if (unsafeImages.Count > 0)
                    verification = verification with {
                        Findings = [.. verification.Findings, .. unsafeImages.Select(r => new CheckFinding(r.Page, "imageMetadata", null, r.Detail))]
                    };
                // IndexSpill above zero means the index took more pages than numbering laid out;
                // the finding is placed on page CoverPages + 1, the first page after the cover
                // pages.
                if (frontMatter is not null && frontMatter.IndexSpill > 0)
                {
                    var indexComputed = frontMatter;
                    verification = verification with {
                        Findings = [
                            .. verification.Findings,
                            new CheckFinding(indexComputed.CoverPages + 1, "indexOverflow", null,
                                             $"the index ran onto {indexComputed.IndexSpill} page(s) more than numbering laid out")
                        ]
                    };
                }
                step("verify");
                // A failed verification leaves the output untouched and Written false unless the
                // request is a preview.
                bool written = verification.Passed || request.Preview;
                if (written) writeProtected(merged, request.Protection, output);
                step("write");
                return new AssemblyResult(assembled.PageCount, numbering.FrontMatterPages, frontMatter?.CoverPages ?? 0,
                                          passes, placements, sources, stamps, warnings,
                                          indexLinks, labelled, verification,
                                          stepTimes) { Written = written, LinkWarnings = docLinks };
            }
            finally
            {
                assembled.Dispose();
            }
        }
        catch (Exception e) when (e is not OperationCanceledException and not OutOfMemoryException)
        {
            // Every other exception is wrapped with the recorded step and entry; cancellation and
            // out-of-memory propagate unwrapped.
            throw new AssemblyException(place.Step, place.EntryId, e);
        }
        finally
        {
            // Runs on every exit: the front matter copy, the layout, each counted source, then the
            // scratch file.
            spill?.Dispose();
            frontMatter?.Dispose();
            foreach (var d in pageCounts.Values) d.Dispose();
            if (merged is not null) DeleteScratch(merged);
        }
    }

    /// <summary>
    /// Only IOException is swallowed; other exceptions from the delete propagate.
    /// </summary>
    internal static void DeleteScratch(string path)
    {
        try { File.Delete(path); } catch (IOException) { }
    }

    /// <summary>The front matter alone, stamped and saved unprotected: (pages, coverPages).</summary>
    public static (int Pages, int Cover) FrontMatter(AssemblyRequest request, Stream output, string workDir,
                                                     CancellationToken ct, Action<int,int>? progress = null)
    {
        // Prepared entries are counted from their sequence length without opening the source, and
        // must have a sequence; other entries need no document, so the throwaway dictionary stays
        // empty.
        var flat = BundleNumbering.Flatten(request.Root, entry => entry.Content is EntryContent.Prepared ready
            ? (ready.Pages ?? throw new ArgumentException("entry " + entry.Id + " has no page sequence")).Count
            : pageCount(entry, new Dictionary<string, QPdfDoc>()));
        // Front matter progress is reported out of 100, and the final call reports 100 of 100.
        var (frontMatter, numbering, _) = renderFrontMatterSettled(request, flat, workDir, ct,
            progress is null ? null : f => progress((int)(f * 100), StepScale));
        using (frontMatter)
        {
            // The using statement accepts null, so this check still runs inside it.
            if (frontMatter is null) throw new ArgumentException("the request has no front matter");
            using var onto = QPdfDoc.Load(new FilePath(frontMatter.PdfPath));
            using var assembled = QPdfDoc.CreateEmpty();
            assembled.AppendPagesFrom(onto);
            ContentExtents extents = new();
            try
            {
                // Stamps and warnings go to throwaway lists, since only the saved pages are
                // returned.
                var overlays = stampPages(assembled, numbering.FrontMatterOnly(), request, page =>
                    new PageContent(extents.Of(frontMatter.PdfPath, page.Index + 1), [], "0 g"), [], []);
                drawOverlays(assembled, overlays, request.Watermark);
            }
            finally
            {
                extents.Dispose();
            }
            assembled.Save(output, true, new QpdfSaveEncryption.Decrypt(), true);
            progress?.Invoke(StepScale, StepScale);
            return (frontMatter.PageCount, frontMatter.CoverPages);
        }
    }

    // one overlay per assembled page, laid out with the request's stamps
    private static List<PageOverlay> stampPages(QPdfDoc assembled, BundleNumbering numbering, AssemblyRequest request,
                                                Func<OutputPage, PageContent> source, List<PlacedStamp> stamps, List<StampWarning> warnings)
    {
        // Each overlay captures its page's display space before stamping.
        var overlays = Enumerable.Range(0, assembled.PageCount)
            .Select(i => new PageOverlay(DisplaySpace.Of(assembled.GetPage(i)))).ToList();
        StampLayout.Apply(numbering, request.Stamps, overlays, source, stamps, warnings);
        return overlays;
    }

    /// <summary>Draws the overlays, watermark first, then commits each page's overlay - moving the page's annotations where it was
    /// shrunk.</summary>
    private static void drawOverlays(QPdfDoc doc, IReadOnlyList<PageOverlay> overlays, WatermarkRule? watermark)
    {
        // The watermark is put on the overlays before they are committed, so it is drawn along
        // with each page's overlay.
        if (watermark is not null) Navigation.AddWatermark(watermark, overlays);
        // One resource set shared by every page's commit in this document.
        var shared = new SharedResources(doc);
        for (int i = 0; i < overlays.Count; i++)
        {
            var page = doc.GetPage(i);
            // Annotations are moved through the shrink transform before the commit, so they stay
            // over the shrunk content.
            if (overlays[i].Shrink is { } m)
                Navigation.MoveAnnotations(doc, page, overlays[i].Space.InUserSpace(m));
            overlays[i].Commit(doc, page, shared);
        }
    }

    // the numbering of the front matter layout, settled: numbering and front matter depend on one another, so a fixed point - start
    // at the estimate, re-render until a layout has as many pages as assumed.
    private static (FrontMatterLayout? Layout, BundleNumbering Numbering, int Passes) renderFrontMatterSettled(
        AssemblyRequest request, IReadOnlyList<FlatEntry> flat, string workDir, CancellationToken ct, Action<double>? progress = null)
    {
        // Without front matter the numbering counts zero front matter pages and no layout is made.
        var numbering = BundleNumbering.Number(flat, request.Numbering, 0);
        var frontMatter = request.FrontMatter;
        if (frontMatter is null) return (null, numbering, 0);
        FrontMatterLayout? layout = null;
        int passes = 0;
        try
        {
            // With a cover, the first guess is 2 pages; if that render gives 3, the next pass
            // assumes 3, and a second render of 3 settles after 2 passes.
            int assumed = (frontMatter.Cover is null ? 0 : 1) + 1;
            for (; ; )
            {
                ct.ThrowIfCancellationRequested();
                numbering = BundleNumbering.Number(flat, request.Numbering, assumed);
                // The previous pass's layout is disposed before it is replaced.
                layout?.Dispose();
                // a pass's share of the whole: the passes done plus this one's fraction
                layout = FrontMatterRenderer.Render(frontMatter, request.Paper, numbering, workDir,
                                                    ct, progress is null ? null : p => progress((passes + p) / (double)MaxLayoutPasses));
                passes++;
                if (layout!.PageCount == assumed) return (layout, numbering, passes);
                // After four layouts without a match this throws, and the catch disposes the last
                // layout.
                if (passes == MaxLayoutPasses) throw new InvalidOperationException($"front matter did not settle after {passes} layouts");
                assumed = layout.PageCount;
            }
        }
        catch
        {
            layout?.Dispose();
            throw;
        }
    }

    // without protection the saved file is copied as is; with it, re-saved with the passwords and permissions
    private static void writeProtected(string path, OutputProtection? protection, Stream output)
    {
        // Without protection the scratch file's bytes are copied unchanged.
        if (protection is null)
        {
            using var assembled = StoredFile.OpenRead(path);
            assembled.CopyTo(output);
        }
        else
        {
            // With protection the file is reloaded and saved again with the passwords and the four
            // permissions.
            using var stamped = QPdfDoc.Load(new FilePath(path));
            stamped.Save(output, true,
                         new QpdfSaveEncryption.SetPassword(protection.UserPassword, protection.OwnerPassword,
                                                            new QpdfPermissions(protection.AllowPrint, protection.AllowCopy,
                                                                                protection.AllowModify, protection.AllowAnnotate)),
                         false);
        }
    }

    /// <summary>The pages an entry contributes: for a prepared entry, its selected sequence count, its source opened once into
    /// counts; a placeholder one page, a slip sheet and a struck-out entry their configured pages.</summary>
    private static int pageCount(AssemblyEntry entry, Dictionary<string, QPdfDoc> counts)
    {
        switch (entry.Content)
        {
            case EntryContent.Prepared ready:
                // Each path is opened once and shared by every entry naming it.
                if (!counts.TryGetValue(ready.Path, out var doc))
                    counts[ready.Path] = doc = QPdfDoc.Load(new FilePath(ready.Path));
                return pageSequence(ready, doc).Count();
            case EntryContent.Placeholder:
                return 1;
            case EntryContent.SlipSheet slip:
                return slip.Pages;
            case EntryContent.StruckOut struck:
                return struck.Pages;
            default:
                // Any other content contributes no pages.
                return 0;
        }
    }

    // a sequence's selections are 1-based positions in the source's page list and may repeat and reorder; none selects every
    // page. Out of range is reported rather than dropped.
    private static IEnumerable<int> pageSequence(EntryContent.Prepared ready, QPdfDoc doc)
    {
        // A null selection means every page, 1 to the page count.
        var count = doc.PageCount;
        if (ready.Pages is null) return Enumerable.Range(1, count);
        // Only the first out-of-range selection is reported: with 5 pages and selections [2, 7,
        // 0], page 7 is named.
        var outOfRange = ready.Pages.Where(n => n < 1 || n > count).Select(n => (int?)n).FirstOrDefault();
        if (outOfRange is { } selected)
            throw new ArgumentException($"{ready.Path} has {count} pages; page {selected} selected");
        // Duplicates and order are kept as given, and an empty selection contributes no pages.
        return ready.Pages;
    }

    // the source document, its 1-based page and that page's redaction, for an output page of a prepared entry
    private static (string Path, int Index, SourceRedaction? Redaction) sourcePage(OutputPage page)
    {
        // DocPage is the 1-based position within the entry's output: with sequence [4, 2], DocPage
        // 2 gives source page 2; without a sequence DocPage is the source page.
        var content = (EntryContent.Prepared)page.Entry!.Entry.Content;
        var index = content.Pages is { } sequence ? sequence[page.DocPage - 1] : page.DocPage;
        // Redactions are looked up by source page number, and a page without one gets null.
        return (content.Path, index, content.Redactions.GetValueOrDefault(index));
    }

    // the text with {page} replaced by the label of the named entry's first output page
    private static string placeIndent(string text, string? entryId, BundleNumbering numbering)
    {
        // Without a named entry the text is returned unchanged.
        if (entryId is null) return text;
        // FirstPage is a 0-based index into the numbering's pages.
        var first = numbering.Entries.FirstOrDefault(e => e.Flat.Entry.Id == entryId)?.FirstPage;
        if (first is not { } index)
            throw new ArgumentException("{page} names entry " + entryId + ", which outputs no page");
        // Every occurrence of {page} is replaced.
        return text.Replace("{page}", numbering.Pages[index].Label, StringComparison.Ordinal);
    }

    // a new page of the paper size with the text centred in Helvetica 14; returns the extent the text covers
    private static Extent placeholderPage(QPdfDoc doc, PaperSize paper, string text)
    {
        const double size = 14;
        var face = StandardFace.Get("Helvetica");
        var width = face.Measure(text, size);
        // Centres the measured width horizontally, with the baseline at half the paper height.
        var x = (paper.Width - width) / 2;
        var y = paper.Height / 2;
        doc.NewPage(paper.Width, paper.Height).DrawText(QPdfStandardFont.Helvetica, size, x, y, text).AppendToDocument();
        // Ascent and descent are in thousandths of the font size, so an ascent of 700 at size 14
        // reaches 9.8 above the baseline; this box becomes the page's entry in the extents used by
        // stamp layout.
        return new Extent(x, y + face.Descent * size / 1000, x + width, y + face.Ascent * size / 1000);
    }
}
