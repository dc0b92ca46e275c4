using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Graphics.Operations.InlineImages;
using UglyToad.PdfPig.Tokens;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Sweeper.Engine.Cleaners;
using Lornetec.Sweeper.Engine.Cleaners.Pdf;
using Lornetec.Sweeper.Engine.Media;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using static Lornetec.Sweeper.Engine.Reports.MetadataEntry;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Bind.Pdf;

// Lornetec.Config (080) is found before the file's usings from inside Lornetec.Bind.Pdf.
using Config = Lornetec.Sweeper.Engine.Policies.Config;

internal static partial class ImageMetadata
{
    /// <summary>
    /// One ExifTool process, started on first use, serves every call.
    /// </summary>
    static readonly Lazy<ExifToolWrapper> ExifTool = new Lazy<ExifToolWrapper>(ExifToolWrapper.CreateStarted);

    static readonly Config Cleaning = new Config(DefaultPolicy.Remove, NullPasswordResolver.Instance, System.Globalization.CultureInfo.InvariantCulture, TimeZoneInfo.Utc);

    static readonly ResourceNode Output = ResourcePath.From(new FilePath("output.pdf"));

    /// <summary>
    /// Structural tags describe the image itself, so keeping them does not count as kept metadata.
    /// </summary>
    static readonly HashSet<string> StructuralTags = new HashSet<string>(StringComparer.Ordinal)
    {
        "MajorBrand", "MinorVersion", "CompatibleBrands", "NumberOfComponents", "BitsPerComponent", "ColorSpecMethod", "ColorSpecPrecedence", "ColorSpecApproximation",
    };

    static ImageMetadata()
    {
        // The ExifTool process is stopped when the process exits.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => StopExifTool();
    }

    internal static void StopExifTool()
    {
        // A process that was never started is not started just to dispose it. The wrapper runs one
        // ExifTool process per call and holds none between calls, so there is nothing left to stop.
    }

    public static (IReadOnlyList<RemovedItem>, IReadOnlyList<PageOutcome.Unsafe>) Strip(QPdfDoc doc, ITempFileFactory temps)
    {
        var cleanImages = new GuardedImageCleaner(new ImageCleaner(ExifTool, temps));
        var removed = new List<RemovedItem>();
        var failed = new List<(QPdfObjectId Id, string Why)>();

        foreach (var id in RewriteBackstop.Reachable(doc).Confined)
        {
            // Reachable ids can point at objects other than image streams, so anything that is not
            // a stream with /Subtype /Image is skipped.
            if (doc.GetObject(id.Id, id.Generation) is not QPdfStream image || image.GetDict().GetValueOrDefault<QPdfName>("/Subtype")?.Value != "/Image") { continue; }
            var cleaning = new CleaningReportBuilder();
            // An image whose /Filter is the single name /DCTDecode bypasses the engine and is
            // handled only by the ExifTool rewrite below.
            if (!IsDct(image))
            {
                EmbeddedImages.Clean(cleanImages, Cleaning, new[] { image }, cleaning.WithPath(Output));
            }
            var report = cleaning.BuildReport();
            var (clearedJpeg, kept) = RewriteJpeg(image, temps);
            var keep = AggregateFor(report);
            // Anything the engine kept wins over the ExifTool result, and a failed image is never
            // also counted as removed.
            if (keep is not null) { failed.Add((id, keep)); continue; }
            if (kept.Count > 0) { failed.Add((id, "kept " + string.Join(", ", kept))); continue; }
            var engineCleaned = report.Entries.Any(e => e.Action is CleaningAction.Remove);
            // Only images that one of the two passes actually changed are recorded.
            if (!clearedJpeg && !engineCleaned) { continue; }
            removed.Add(new RemovedItem(0, RemovedKind.Metadata, $"image {id.Id} {id.Generation} R"));
        }
        foreach (var content in InlineImageHolders(doc))
        {
            ClearInline(content, data => RewriteJpeg(data, true, temps), removed, failed);
        }
        return (removed, failed.Count == 0 ? new List<PageOutcome.Unsafe>() : ReachabilityFailures(doc, failed));
    }

    /// <summary>The assembled output's images stripped the same way; what could not be cleared, by page.</summary>
    public static IReadOnlyList<PageOutcome.Unsafe> StripFromOutput(QPdfDoc doc) => Strip(doc, TempFileFactory.Default).Item2;

    /// <summary>Clears the metadata of a /DCTDecode image stream in place through ExifTool; other images are left to
    ///     the engine.</summary>
    /// <returns>Whether the stream's bytes were replaced, and the tags still present.</returns>
    static (bool, List<string>) RewriteJpeg(QPdfStream image, ITempFileFactory temps)
    {
        if (!IsDct(image)) { return (false, new List<string>()); }
        byte[] jpeg = image.GetRawData();
        var (cleared, residue) = ClearJpeg(jpeg, temps);
        // An image that keeps metadata, or already had none, is left as it was.
        if (residue.Count > 0 || ReferenceEquals(cleared, jpeg)) { return (false, residue); }
        image.ReplaceRawDataUnwrapped(cleared, "/DCTDecode");
        return (true, residue);
    }

    /// <inheritdoc cref="RewriteJpeg(byte[],bool,ITempFileFactory)"/>
    public static (byte[], List<string>) ClearJpeg(byte[] jpeg, ITempFileFactory temps) =>
        EmbeddedMetadata.Residue(jpeg, true).Count != 0
            ? RewriteJpeg(jpeg, true, temps)
            : (jpeg, new List<string>());

    /// <summary>Runs the image through ExifTool and reads back the metadata still present in its output.</summary>
    /// <param name="jpeg">The image's bytes.</param>
    /// <param name="dct">Whether the bytes are a bare JPEG stream, or an image within a container.</param>
    /// <returns>The bytes ExifTool left (trimmed to the image for a bare JPEG stream), and the tags still present in
    ///     them; when ExifTool failed and nothing remains, its warnings.</returns>
    static (byte[], List<string>) RewriteJpeg(byte[] jpeg, bool dct, ITempFileFactory temps)
    {
        using var temp = temps.FromBytes(new FileName("image", dct ? FileExtension.Jpg : FileExtension.Png), jpeg).AsDisposable();
        ExifToolResponse response = ExifTool.Value.ClearExifAll(temp.FilePath.ToString(), Array.Empty<MediaMetadataTag>(), Array.Empty<MediaMetadataTag>());
        byte[] stripped = File.ReadAllBytes(temp.FilePath.ToString());
        // A bare JPEG stream is trimmed so the residue is read from the bytes that go back into
        // the PDF.
        if (dct) { stripped = EmbeddedMetadata.Trimmed(stripped); }
        var residue = EmbeddedMetadata.Residue(stripped, dct);
        // A failed run that shows no residue still reports its warnings, so the failure is not
        // lost.
        if (!response.IsSuccess && residue.Count == 0)
        {
            residue.Add("ExifTool: " + response.Warnings);
        }

        return (stripped, residue);
    }

    /// <summary>Clears the metadata of the JPEG inline images in a content stream and splices the cleared images back
    ///     in; a stream that cannot be parsed or spliced, or an image that keeps metadata, is reported as failed.</summary>
#pragma warning disable MA0051 // Method is too long.
    static void ClearInline(QPdfStream c, Func<byte[], (byte[] Bytes, List<string> Residue)> clear, List<RemovedItem> removed, List<(QPdfObjectId Id, string Why)> failed)
    {
        var id = c.GetId();
        try
        {
            byte[] data = c.GetData();
            // Streams that cannot hold an inline image are not parsed at all.
            if (!OperatorSpans.MayHoldInlineImage(data)) { return; }
            IReadOnlyList<IGraphicsStateOperation>? ops = OperatorSpans.Operations(data);
            // Without operator spans nothing can be spliced, and the stream may still hold images,
            // so this counts as a failure rather than a pass.
            if (ops is null || OperatorSpans.Ends(data, ops) is null)
            {
                failed.Add((id, "content that may hold inline images not parsed"));
                return;
            }
            var splices = new SortedDictionary<int, string>();
            // An EI needs the BI and ID before it, so scanning starts at index 2.
            for (var i = 2; i < ops.Count; i++)
            {
                if (ops[i] is not EndInlineImage end) { continue; }
                if (ops[i - 1] is not BeginInlineImageData data2 || ops[i - 2] is not BeginInlineImage) { continue; }
                // Only images whose last filter is DCTDecode are cleared; the filters before it are undone first.
                var dict = new DictionaryToken(data2.Dictionary);
                IReadOnlyList<string> lastFilter = ImageCodec.FilterNames(InlineImages.Expanded(dict));
                if (lastFilter.Count == 0 || lastFilter[lastFilter.Count - 1] != "DCTDecode") { continue; }
                // Names come back without a slash and are decoded in order; [FlateDecode,
                // DCTDecode] decodes "/FlateDecode" to reach the JPEG.
                var dataFilters = lastFilter.Take(lastFilter.Count - 1).Select(f => "/" + f).ToList();
                byte[] encodedJpg = dataFilters.Count == 0 ? end.ImageData.ToArray() : PdfFilters.Decode(end.ImageData.ToArray(), dataFilters);
                // Images that already carry no metadata are left byte for byte.
                if (EmbeddedMetadata.Residue(encodedJpg, true).Count == 0) { continue; }
                var cut = clear(encodedJpg);
                byte[] clearJpg = cut.Bytes;
                List<string> residue = cut.Residue;
                // The same array back with no residue means the image was left unchanged.
                if (residue.Count == 0 && ReferenceEquals(clearJpg, encodedJpg)) { continue; }
                if (residue.Count > 0)
                {
                    failed.Add((id, $"inline image at op {i - 2} kept {string.Join(", ", residue)}"));
                    // One image that keeps metadata fails the whole stream, and none of its images
                    // are spliced.
                    return;
                }
                // The BI entry carries the whole re-encoded image, and ID and EI become empty so
                // the image is not written twice.
                splices[i - 2] = InlineImages.Reencoded(dict, clearJpg);
                splices[i - 1] = "";
                splices[i] = "";
            }
            if (splices.Count == 0) { return; }
            byte[]? spliced = OperatorSpans.Splice(data, ops, splices);
            if (spliced is null)
            {
                failed.Add((id, "inline images not spliced"));
                return;
            }
            c.ReplaceData(spliced);
            // Each cleared image adds three splice entries (BI, ID, EI), so six entries mean two
            // images.
            for (var i = 0; i < splices.Count / 3; i++) { removed.Add(new RemovedItem(0, RemovedKind.Metadata, $"image inline in {id.Id} {id.Generation} R")); }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            // A content stream that could not be read may still hold images.
            failed.Add((id, "inline images unread: " + e.Message));
        }
    }
#pragma warning restore MA0051
    static IEnumerable<QPdfStream> InlineImageHolders(QPdfDoc a)
    {
        // Walks everything reachable from the trailer and gathers the streams that may draw inline images: page
        // contents, forms, tiling patterns, Type 3 glyph procedures and appearance streams.
        var byId = new Dictionary<QPdfObjectId, QPdfStream>();
        var seen = new HashSet<QPdfObjectId>();
        var stack = new Stack<QPdfObject>(new QPdfObject[] { a.Trailer });
        while (stack.Count > 0)
        {
            QPdfObject v = stack.Pop();
            // Only indirect objects are tracked, which stops cycles through references.
            if (v.IsIndirect() && !seen.Add(v.GetId())) { continue; }
            if (v is QPdfStream s)
            {
                QPdfDict d = s.GetDict();
                // Forms and tiling patterns (PatternType 1) are content streams of their own; the
                // dictionary is still walked for the resources they use.
                if (d.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Form" || d.GetValueOrDefault<QPdfInteger>("/PatternType")?.Value == 1) { Collect(new QPdfObject[] { s }); }
                stack.Push(d);
            }
            else if (v is QPdfDict d)
            {
                if (d.GetValueOrDefault<QPdfName>("/Type")?.Value == "/Page" && d.GetValueOrDefault<QPdfObject>("/Contents") is { } c)
                {
                    // /Contents is either one stream or an array of streams.
                    Collect(c is QPdfArray arr ? arr.Items : new[] { c });
                }
                if (d.GetValueOrDefault<QPdfDict>("/CharProcs") is { } charprocs) { Collect(charprocs.GetKeys().Select(charprocs.GetKey)); }
                // Appearance dictionaries hold streams directly or one level down, per appearance state.
                if (d.GetValueOrDefault<QPdfDict>("/AP") is { } ap) { Collect(ap.GetKeys().Select(ap.GetKey).SelectMany(entry => entry is QPdfDict x ? x.GetKeys().Select(x.GetKey) : new[] { entry })); }
                foreach (QPdfObject child in d.GetKeys().Select(d.GetKey)) { stack.Push(child); }
                continue;
            }
            else if (v is QPdfArray arr)
            {
                foreach (QPdfObject item in arr.Items) { stack.Push(item); }
                continue;
            }
            else { continue; }
        }

        // A stream reached through several paths appears once.
        return byId.Values;

        void Collect(IEnumerable<QPdfObject> items)
        {
            foreach (QPdfStream found in items.OfType<QPdfStream>()) { byId.TryAdd(found.GetId(), found); }
        }
    }
    /// <summary>Whether the image's filter is DCTDecode alone.</summary>
    static bool IsDct(QPdfStream a)
    {
        // An array holding only /DCTDecode is not a name, so it does not count here.
        return a.GetDict().GetValueOrDefault<QPdfObject>("/Filter") is QPdfName n && n.Value == "/DCTDecode";
    }

    static string? AggregateFor(CleaningReport report)
    {
        // The group prefix is dropped, so "XMP:Creator" becomes "Creator"; a key without a colon
        // is kept whole.
        var tags = report.Entries.Where(e => e.Action is CleaningAction.Preserve).Select(e => e.Entry is MediaTag t ? t.Key.Substring(t.Key.LastIndexOf(':') + 1) : e.Entry.ToString()!).Where(t => !StructuralTags.Contains(t)).ToList();
        // LimitedPolicySupport issues that asked to preserve are ignored; every other issue
        // counts, under its type name.
        var kept = report.Issues.Where(i => i.Issue is not Issue.LimitedPolicySupport l || l.RequestedAction != CleaningActionKind.Preserve).Select(i => i.Issue.GetType().Name).ToList();
        if (tags.Count + kept.Count == 0) { return null; }
        return string.Join(", ", kept.Concat(tags.Select(k => "kept " + k)).Distinct());
    }

    static List<PageOutcome.Unsafe> ReachabilityFailures(QPdfDoc a, List<(QPdfObjectId Id, string Why)> failed)
    {
        var pages = a.EnumeratePages().ToList();
        var outcomes = new List<PageOutcome.Unsafe>();
        for (var i = 0; i < pages.Count; i++)
        {
            // A page reaches objects through its inherited resources, its contents and its
            // annotations' appearance dictionaries; missing entries are dropped by OfType.
            var reach = RewriteBackstop.Reach(new QPdfObject[] { pages[i].GetHandle().GetInheritedOrDefault<QPdfDict>("/Resources"), pages[i].Contents }.Concat(pages[i].Annots?.Items.OfType<QPdfDict>().Select(d => d.GetValueOrDefault<QPdfDict>("/AP")) ?? Array.Empty<QPdfDict?>()).OfType<QPdfObject>());
            // Only the first failure the page reaches is reported for it.
            var hit = failed.FirstOrDefault(f => reach.Contains(f.Id));
            // FirstOrDefault yields a default tuple with a null Why when nothing on this page
            // failed.
            if (hit.Why != null)
            {
                outcomes.Add(new PageOutcome.Unsafe(i + 1, "imageMetadata", $"{hit.Id.Id} {hit.Id.Generation} R: {hit.Why}"));
            }
        }
        // If failures exist but no page reaches any failed object, every page is flagged, because
        // the failure cannot be pinned to a page.
        return outcomes.Count > 0 ? outcomes : pages.Select((_, i) => new PageOutcome.Unsafe(i + 1, "imageMetadata", "an uncleaned image no page reaches")).ToList();
    }

    internal static IEnumerable<QPdfObject> Values(QPdfDict d)
        => d.GetKeys().Select(d.GetKey);

    sealed class GuardedImageCleaner : IDispatchingCleaner
    {
        readonly ImageCleaner cleaner;
        readonly IReadOnlyCollection<FileExtension> extensions;

        public GuardedImageCleaner(ImageCleaner cleaner)
        {
            this.cleaner = cleaner;
            extensions = new[] { FileExtension.Jpeg, FileExtension.Png };
        }

        public IReadOnlyCollection<FileExtension> SupportedExtensions => extensions;

        public IEnumerable<IssueItem> CheckAccess(IPasswordResolver passwords, ResourceNode node, Stream stream, FileExtension extension) =>
            Array.Empty<IssueItem>();

        /// <summary>
        /// This cleaner only cleans; scanning is not offered.
        /// </summary>
        public void Scan(Config config, ScanReportBuilder report, ResourceNode node, Stream stream, FileExtension extension) =>
            throw new NotSupportedException();

        public Stream Clean(Config config, CleaningReportBuilder report, ResourceNode node, Stream stream, FileExtension extension)
        {
            // An engine exception becomes an EngineFailure issue, which marks the image as failed,
            // and the original stream is returned.
            try { return cleaner.Clean(config, report, node, stream); }
            catch (Exception e) when (e is not OutOfMemoryException) { report.Add(node, new Issue.EngineFailure(e.Message)); return stream; }
        }
    }
}
