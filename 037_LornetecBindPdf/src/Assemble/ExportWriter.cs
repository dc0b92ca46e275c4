using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Writes the export deliverable from a verified result: the requested pages of the finished
/// document, with any watermark stamped on those pages and any protection applied on save.
/// The whole document with neither watermark nor protection is copied as it is.
/// </summary>
public static class ExportWriter
{
    /// <summary>One run from <paramref name="first"/> to <paramref name="to"/>, or to the last
    /// page when <paramref name="to"/> is not given.</summary>
    public static void Write(string verified, int first, int? to, WatermarkRule? watermark,
        OutputProtection? protection, Stream output)
        => Write(verified, count => [new PageRun(first, to ?? count)], watermark, protection, output);

    /// <param name="runs">the pages of the finished document in the engine's own page
    /// numbers, one based.</param>
    public static void Write(string verified, IReadOnlyList<PageRun> runs,
        WatermarkRule? watermark, OutputProtection? protection, Stream output)
        => Write(verified, _ =>
            { if (runs.Count == 0) throw new ArgumentException("no pages", nameof(runs));
              // An empty list fails here, before any page range is checked.
              return runs; }, watermark, protection, output);

    private static void Write(string verified, Func<int, IReadOnlyList<PageRun>> runsOf,
        WatermarkRule? watermark, OutputProtection? protection, Stream output)
    {
        using var source = QPdfDoc.Load(new Lornetec.Utilities.NetStandard.Files.FilePath(verified));
        // The runs are built after loading so the single-run overload can default its end to the
        // page count.
        var runs = runsOf(source.PageCount);
        // Each run must lie within 1..PageCount. Nothing rejects overlapping or out-of-order runs,
        // so pages can repeat.
        foreach (var (first, last) in runs)
            if (first < 1 || last < first || last > source.PageCount)
                throw new ArgumentOutOfRangeException(nameof(runsOf),
                    $"pages {first}-{last} of a {source.PageCount}-page output");

        // Only a single run covering 1..PageCount counts as whole. Runs 1-3 and 4-10 of a 10-page
        // file are still copied page by page.
        var whole = runs is [{ First: 1 } r] && r.Last == source.PageCount;
        if (whole && watermark is null && protection is null)
        {
            using var input = Bind.Text.StoredFile.OpenRead(verified);
            input.CopyTo(output);
            return;
        }

        // For the whole document the source is edited and saved in place, so no target is created.
        using var target = whole ? null : QPdfDoc.CreateEmpty();
        var doc = target ?? source;
        // The requested pages, run by run in the order given.
        target?.AppendPagesFrom(source, runs.SelectMany(r => Enumerable.Range(r.First - 1, r.Count)));

        if (watermark is not null)
        {
            // One overlay for each output page, so overlays[i] is committed onto page i.
            var overlays = Enumerable.Range(0, doc.PageCount)
                .Select(i => new PageOverlay(DisplaySpace.Of(doc.GetPage(i)))).ToList();
            Navigation.AddWatermark(watermark, overlays);
            // One dictionary for the document, not one per stamped page.
            var shared = new SharedResources(doc);
            for (int i = 0; i < overlays.Count; i++)
                overlays[i].Commit(doc, doc.GetPage(i), shared);
        }

        // Without protection the output is saved unencrypted, even if the verified file was
        // encrypted.
        doc.Save(output,
            encryption: protection is not null
                ? new QpdfSaveEncryption.SetPassword(protection.UserPassword, protection.OwnerPassword,
                    new QpdfPermissions(protection.AllowPrint, protection.AllowCopy,
                        protection.AllowModify, protection.AllowAnnotate))
                : new QpdfSaveEncryption.Decrypt(),
            // Object streams only when the file is not encrypted.
            objectStreams: protection is null);
    }
}
