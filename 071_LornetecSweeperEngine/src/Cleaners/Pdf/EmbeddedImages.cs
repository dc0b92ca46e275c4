using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

/// <summary>
/// Scans and cleans image streams embedded in a page's resources — page-level `/XObject`s
/// with `/Subtype /Image`, plus images nested inside form XObjects (recursively).
/// Each image's raw bytes are handed to the dispatching cleaner under the appropriate
/// file extension, and swapped back in unwrapped — leaving the stream with only its
/// terminal filter.
/// </summary>
internal class EmbeddedImages : IStep
{
    /// <summary>Terminal image filters PDF defines outright.</summary>
    private static readonly Dictionary<string, (FileExtension Extension, string TerminalFilter)> ImageFilters = new()
    {
        ["/DCTDecode"] = (FileExtension.Jpeg, "/DCTDecode"),
        ["/JPXDecode"] = (FileExtension.Jpx, "/JPXDecode"),
    };

    /// <summary>
    /// Bitonal image codecs — left untouched.
    /// </summary>
    private static readonly HashSet<string> LeftAsIsFilters = new()
    {
        "/JBIG2Decode",
        "/CCITTFaxDecode",
    };

    public void Scan(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileScanBuilder report)
    {
        // One visited set serves the whole walk, so an image or form shared by several pages is
        // scanned only once.
        int n = 0;
        HashSet<QPdfObjectId> visited = new();
        foreach (QPdfStream image in EnumerateImages(doc, visited))
        {
            // Classify returns null for unfiltered images. Null matches no case here, so such
            // images are passed over and take no number.
            switch (Classify(image))
            {
                case Classification.Unsupported(var filter):
                    // n counts only images that are reported or handed on, never skipped ones.
                    // Clean follows the same rule, so an image gets the same child name in both
                    // passes.
                    report.AddChild($"image{n++} ({filter})", new Issue.UnsupportedFile());
                    break;
                case Classification.Supported s:
                {
                    // A chain that Classify accepts can still be refused here, when the cleaner
                    // lacks that extension or the wrappers fail to decode. It is then reported
                    // with its full filter list.
                    if (!cleaner.SupportedExtensions.Contains(s.Extension)
                        || !TryDecodeToRaw(image, s, out byte[] raw))
                    {
                        report.AddChild($"image{n++} ({s.OriginalFilterRepr})", new Issue.UnsupportedFile());
                        break;
                    }
                    using var data = new MemoryStream(raw);
                    cleaner.ScanChild(config, report.Report, report.Path,
                        (FilePath)$"image{n++}{s.Extension.ToRepr()}", data);
                    break;
                }
                case Classification.Skipped:
                    break;
            }
        }
    }

    public void Clean(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileCleaningBuilder report)
    {
        // A fresh set is used, so Clean does not depend on whether Scan ran first.
        Clean(cleaner, config, EnumerateImages(doc, new HashSet<QPdfObjectId>()), report);
    }

    internal static void Clean(
        IDispatchingCleaner cleaner,
        Config config,
        IEnumerable<QPdfStream> images,
        FileCleaningBuilder report)
    {
        int n = 0;
        foreach (QPdfStream image in images)
        {
            switch (Classify(image))
            {
                case Classification.Unsupported(var filter):
                    report.AddChild($"image{n++} ({filter})", new Issue.UnsupportedFile());
                    break;
                case Classification.Supported s:
                {
                    if (!cleaner.SupportedExtensions.Contains(s.Extension)
                        || !TryDecodeToRaw(image, s, out byte[] raw))
                    {
                        report.AddChild($"image{n++} ({s.OriginalFilterRepr})", new Issue.UnsupportedFile());
                        break;
                    }
                    // If CleanChild returns data itself, both usings dispose the same
                    // MemoryStream, and a second Dispose does nothing.
                    using var data = new MemoryStream(raw);
                    using Stream cleaned = cleaner.CleanChild(config, report.Report, report.Path,
                        (FilePath)$"image{n++}{s.Extension.ToRepr()}", data);
                    // ReferenceEquals: the backends hand back the same instance unchanged
                    // when nothing was tampered with.
                    if (ReferenceEquals(cleaned, data)) break;
                    byte[] c = cleaned.ReadFully();
                    // c is codec data with the wrappers already undone, so only the terminal
                    // filter may stay on the stream.
                    image.ReplaceRawDataUnwrapped(c, s.TerminalFilter);
                    break;
                }
                case Classification.Skipped:
                    break;
            }
        }
    }

    /// <summary>
    /// Undoes the static wrappers down to the terminal image codec.
    /// Returns false on stream data that can't be undone rather than failing the whole run.
    /// </summary>
    private static bool TryDecodeToRaw(QPdfStream image, Classification.Supported s, out byte[] raw)
    {
        // Only InvalidDataException and NotSupportedException become false; any other exception
        // still ends the run.
        try
        {
            byte[] encoded = image.GetRawData();
            // With no wrappers, the stored bytes are already codec data and are used as they are.
            raw = s.Wrappers.Count == 0 ? encoded : PdfFilters.Decode(encoded, s.Wrappers);
        }
        catch (Exception ex) when (ex is InvalidDataException or NotSupportedException)
        {
            raw = [];
            return false;
        }
        return true;
    }

    /// <summary>
    /// Every distinct image stream reachable from the document's pages — page-level
    /// resources and form XObjects nested inside them, recursively. Tiling patterns and
    /// type-3 fonts are not searched.
    /// </summary>
    private static IEnumerable<QPdfStream> EnumerateImages(QPdfDoc doc, HashSet<QPdfObjectId> visited)
    {
        foreach (QPdfPage page in doc.EnumeratePages())
            foreach (QPdfStream stream in EnumerateResourceImages(page.Resources, visited))
                yield return stream;
    }

    private static IEnumerable<QPdfStream> EnumerateResourceImages(QPdfDict resources, HashSet<QPdfObjectId> visited)
    {
        if (!resources.TryGetValue("/XObject", out QPdfDict xobjects))
            yield break;
        // A shared XObject dictionary is entered only once, which also stops the recursion when a
        // form reaches resources that were already entered.
        if (xobjects.IsIndirect() && !visited.Add(xobjects.GetId()))
            yield break;

        foreach (string key in xobjects.GetKeys())
        {
            if (xobjects.GetKey(key) is not QPdfStream stream)
                continue;
            // Form XObjects can repeat as the same indirect object; visit each only once.
            if (stream.IsIndirect() && !visited.Add(stream.GetId()))
                continue;
            QPdfDict dict = stream.GetDict();
            // An XObject without /Subtype is neither an image nor a form, so it is ignored.
            if (!dict.TryGetValue("/Subtype", out QPdfName subtype))
                continue;
            if (subtype.Value == "/Image")
            {
                yield return stream;
                continue;
            }
            if (subtype.Value != "/Form" || !dict.TryGetValue("/Resources", out QPdfDict formResources))
                continue;
            // A form without its own /Resources inherits the page's, already visited above.
            if (formResources.IsIndirect() && !visited.Add(formResources.GetId()))
                continue;
            foreach (QPdfStream nested in EnumerateResourceImages(formResources, visited))
                yield return nested;
        }
    }

    private static Classification Classify(QPdfStream image)
    {
        if (!image.GetDict().TryGetValue("/Filter", out QPdfObject filter))
            return null!; // unfiltered — nothing to undo and no codec to scan
        // /Filter may be one name or an array of names. Both give an ordered list, such as
        // [/FlateDecode /DCTDecode].
        List<string> filters = filter.SelfOrDescendants<QPdfName>().Select(f => f.Value).ToList();
        // An empty filter array is treated like no filter at all.
        if (filters.Count == 0) return null!;

        // Filters are undone in order, so the last one is the codec. For [/FlateDecode,
        // /DCTDecode]: wrappers = [/FlateDecode], terminal = /DCTDecode, repr = "/FlateDecode,
        // /DCTDecode".
        List<string> wrappers = filters[..^1];
        string terminal = filters[^1];
        string repr = string.Join(", ", filters);

        bool allSupported = wrappers.All(PdfFilters.IsSupported);
        if (ImageFilters.TryGetValue(terminal, out var img) && allSupported)
            return new Classification.Supported(img.Extension, img.TerminalFilter, wrappers, repr);
        if (LeftAsIsFilters.Contains(terminal) && allSupported)
            return new Classification.Skipped();
        if (PdfFilters.IsSupported(terminal) && allSupported)
            return new Classification.Skipped(); // not an image codec; nothing to clean
        // Any unsupported wrapper lands here even when the terminal filter is a known codec, and
        // so does an unknown terminal filter.
        return new Classification.Unsupported(repr);
    }

    private abstract record Classification
    {
        public sealed record Supported(
            FileExtension Extension,
            string TerminalFilter,
            IReadOnlyList<string> Wrappers,
            string OriginalFilterRepr) : Classification;

        public sealed record Unsupported(string FilterRepr) : Classification;

        public sealed record Skipped : Classification;
    }
}
