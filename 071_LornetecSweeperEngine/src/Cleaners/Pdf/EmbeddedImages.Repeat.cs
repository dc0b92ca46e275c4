/*
 * Finds the image XObjects reachable from a PDF's pages, classifies each by its /Filter chain, and
 * hands JPEG and JPEG 2000 images to the dispatching cleaner as child files. Scan and Clean share
 * the same walk: EnumerateEmbeddedObjects goes through each page's resources, EnumerateResources
 * recurses into form XObjects, and Classify sorts each image into supported, skipped or
 * unsupported. Each call makes its own set of visited indirect object ids, which stops repeats and
 * cycles. Supported images are decoded down to their terminal image filter by TryDecode, and Clean
 * stores cleaned bytes back together with that terminal filter name.
 */
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Sweeper.Engine.Cleaners;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

internal class EmbeddedImages : IStep
{
    /// <summary>
    /// Terminal filters whose decoded-to-terminal data is itself an image file. The extension names
    /// the child and picks the cleaner, and the filter name is passed back when the cleaned data is
    /// stored.
    /// </summary>
    private static readonly Dictionary<string, (FileExtension Ext, string Repr)> KnownSimpleImageFilters =
        new Dictionary<string, (FileExtension, string)>
        {
            { "/DCTDecode", (FileExtension.Jpg, "/DCTDecode") },
            { "/JPXDecode", (FileExtension.Jpx, "/JPXDecode") },
        };

    /// <summary>
    /// Image codecs that are not handed to the cleaner. Classify marks them skipped only when every
    /// wrapper filter is also supported.
    /// </summary>
    private static readonly HashSet<string> SkipSimpleImageFilters =
        new HashSet<string>
        {
            "/JBIG2Decode", "/CCITTFaxDecode",
        };

    public void Scan(IDispatchingCleaner cleaner, Config config, QPdfDoc doc,
        FileScanBuilder report)
    {
        // One counter for every reported image, whether it is an issue or a scanned child, so
        // names run image0, image1, ... in walk order.
        var nImages = 0;

        var visitedObjects = new HashSet<QPdfObjectId>();

        foreach (var (stream, classification) in EnumerateEmbeddedObjects(doc, visitedObjects))
        {
            switch (classification)
            {
                case Classification.Unsupported availability:
                    report.AddChild(
                        $"image{nImages++} ({availability.FilterRepr})",
                        new Issue.UnsupportedFile());
                    break;
                case Classification.Supported decoder:
                {
                    // A filter chain can be decodable while no registered cleaner handles that
                    // extension. It is then reported like an unsupported filter.
                    if (!cleaner.SupportedExtensions.Contains(decoder.Extension))
                    {
                        report.AddChild(
                            $"image{nImages++} ({decoder.OriginalFilterRepr})",
                            new Issue.UnsupportedFile());
                        break;
                    }

                    if (!TryDecode(stream, decoder, out var decodedBytes))
                    {
                        report.AddChild(
                            $"image{nImages++} ({decoder.OriginalFilterRepr})",
                            new Issue.UnsupportedFile());
                        break;
                    }

                    using var sub = new MemoryStream(decodedBytes);
                    // With the counter at 2 and a JPEG, the child is named "image2" plus the repr
                    // of the Jpg extension, and the counter moves to 3.
                    cleaner.ScanChild(config, report.Report, report.Path, (FilePath)$"image{nImages++}{decoder.Extension.ToRepr()}", sub);
                    break;
                }
                case Classification.Skipped:
                    break;
            }
        }
    }

    public void Clean(IDispatchingCleaner cleaner, Config config, QPdfDoc doc,
        FileCleaningBuilder report)
    {
        // Mirrors Scan, so an image gets the same name in both passes.
        var nImages = 0;

        var visitedObjects = new HashSet<QPdfObjectId>();

        foreach (var (stream, classification) in EnumerateEmbeddedObjects(doc, visitedObjects))
        {
            switch (classification)
            {
                case Classification.Unsupported availability:
                    report.AddChild(
                        $"image{nImages++} ({availability.FilterRepr})",
                        new Issue.UnsupportedFile());
                    break;
                case Classification.Supported decoder:
                {
                    if (!cleaner.SupportedExtensions.Contains(decoder.Extension))
                    {
                        report.AddChild(
                            $"image{nImages++} ({decoder.OriginalFilterRepr})",
                            new Issue.UnsupportedFile());
                        break;
                    }

                    if (!TryDecode(stream, decoder, out var decodedBytes))
                    {
                        report.AddChild(
                            $"image{nImages++} ({decoder.OriginalFilterRepr})",
                            new Issue.UnsupportedFile());
                        break;
                    }

                    using var sub = new MemoryStream(decodedBytes);
                    Stream processed = cleaner.CleanChild(
                        config, report.Report, report.Path, (FilePath)$"image{nImages++}{decoder.Extension.ToRepr()}", sub);
                    try
                    {
                        // The same stream coming back means the image needs no change, and the PDF
                        // stream is left untouched. The finally block still disposes it.
                        if (ReferenceEquals(processed, sub)) break;

                        var cleanedBytes = processed.ReadFully();
                        // Wrapper filters are not reapplied. Only the terminal filter name goes
                        // along with the cleaned bytes.
                        stream.ReplaceRawData(cleanedBytes, decoder.TerminalFilter);
                    }
                    finally { processed?.Dispose(); }
                    break;
                }
                case Classification.Skipped:
                    break;
            }
        }
    }

    /// <summary>
    /// Result of Classify. Supported carries the extension, terminal filter, wrapper filters to
    /// undo and a display string. Unsupported carries only the display string, and Skipped produces
    /// no report entry.
    /// </summary>
    private abstract record Classification
    {
        public sealed record Supported(FileExtension Extension, string TerminalFilter, IReadOnlyList<string> Wrappers, string OriginalFilterRepr)
            : Classification;

        public sealed record Unsupported(string FilterRepr) : Classification;

        public sealed record Skipped : Classification;
    }

    private static bool TryDecode(QPdfStream stream, Classification.Supported decoder,
        out byte[] bytes)
    {
        // Only InvalidDataException and NotSupportedException count as a failed decode. Any other
        // exception propagates out of Scan or Clean.
        try
        {
            var raw = stream.GetRawData();
            // With no wrappers, the raw data already is the image file. For [/FlateDecode,
            // /DCTDecode], the Flate layer is undone and JPEG bytes remain.
            bytes = decoder.Wrappers.Count == 0
                ? raw
                : PdfFilters.Decode(raw, decoder.Wrappers);
        }
        catch (Exception ex) when (ex is InvalidDataException or NotSupportedException)
        {
            bytes = System.Array.Empty<byte>();
            return false;
        }
        return true;
    }

    private static IEnumerable<(QPdfStream Stream, Classification Classification)>
        EnumerateEmbeddedObjects(QPdfDoc doc, HashSet<QPdfObjectId> visited)
    {
        foreach (var page in doc.EnumeratePages())
        {
            foreach (var pair in EnumerateResources(page.Resources, visited))
                yield return pair;
        }
    }

    private static IEnumerable<(QPdfStream Stream, Classification Classification)>
        EnumerateResources(QPdfDict resources, HashSet<QPdfObjectId> visited)
    {
        if (!resources.TryGetValue("/XObject", out QPdfDict xobjects))
            yield break;

        // Indirect resource dictionaries shared by several pages are walked once. Direct objects
        // have no id and are walked every time.
        if (xobjects.IsIndirect() && !visited.Add(xobjects.GetId()))
            yield break;

        foreach (var key in xobjects.GetKeys())
        {
            // Non-stream entries cannot be images or forms.
            if (xobjects.GetKey(key) is not QPdfStream xobject)
                continue;

            // An image referenced from two pages is yielded once, so it gets a single name and is
            // cleaned once.
            if (xobject.IsIndirect() && !visited.Add(xobject.GetId()))
                continue;

            var dict = xobject.GetDict();
            if (!dict.TryGetValue("/Subtype", out QPdfName subtype))
                continue;

            if (subtype.Value == "/Image")
            {
                if (!dict.TryGetValue("/Filter", out QPdfObject filterObj))
                    continue;

                // Gathers a single name or every name of a filter array, in order, which gives the
                // chain Classify expects.
                var names = filterObj.SelfOrDescendants<QPdfName>()
                    .Select(f => f.Value)
                    .ToList();

                // Images without filter names are not yielded at all.
                if (names.Count == 0)
                    continue;

                yield return (xobject, Classify(names));
                continue;
            }

            // Forms carry their own resources. The recursion shares the visited set, so a form
            // that references itself stops.
            if (subtype.Value == "/Form")
            {
                if (!dict.TryGetValue("/Resources", out QPdfDict formResources)) continue;
                if (formResources.IsIndirect() && !visited.Add(formResources.GetId())) continue;

                foreach (var inner in EnumerateResources(formResources, visited))
                    yield return inner;
            }
        }
    }

    private static Classification Classify(IReadOnlyList<string> filters)
    {
        // The last filter is the image codec, and the earlier ones are wrappers. For
        // [/ASCII85Decode, /DCTDecode], the terminal is /DCTDecode, the wrappers are
        // [/ASCII85Decode], and the display string is "/ASCII85Decode, /DCTDecode".
        var terminal = filters[^1];
        var wrappers = filters.Take(filters.Count - 1).ToList();
        var originalRepr = string.Join(", ", filters);

        var allWrappersSupported = wrappers.All(PdfFilters.IsSupported);

        if (KnownSimpleImageFilters.TryGetValue(terminal, out var ftr)
            && allWrappersSupported)
            return new Classification.Supported(ftr.Ext, ftr.Repr, wrappers, originalRepr);

        if (SkipSimpleImageFilters.Contains(terminal) && allWrappersSupported)
            return new Classification.Skipped();

        // Any other terminal that PdfFilters can decode, with decodable wrappers, is skipped.
        // Everything else, including a known codec behind an unsupported wrapper, is reported as
        // unsupported.
        if (PdfFilters.IsSupported(terminal) && allWrappersSupported)
            return new Classification.Skipped();

        return new Classification.Unsupported(originalRepr);
    }
}
