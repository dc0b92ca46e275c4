/*
 * Checks that images the cleaning bands cut into still paint the same samples everywhere outside
 * the removed areas. It finds original images a band overlaps, then pairs each with the
 * transparent output images that sit on whole samples of its grid. It compares the paired samples,
 * the descriptive dictionary entries and the masks, and checks that each visible, unremoved sample
 * is drawn by some paired output. Decoded samples are cached per indirect reference, so an XObject
 * drawn on several pages is decoded once per document. Copies of both files are then saved with
 * every compared image and its soft mask replaced by a blank one-sample image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf.Verify
    {
    /// <summary>
    /// Decoded image samples of the original and the output, for the checks that look at what an image paints rather
    /// than where it lies.
    /// </summary>
    internal sealed class SampledImages
        {
        /// <summary>
        /// Both mask entries are compared sample by sample in OutputMismatch, /SMask first; only
        /// stream-valued entries count there.
        /// </summary>
        private static readonly string[] MaskKeys = { "SMask", "Mask" };
        /// <summary>
        /// Entries whose values must match between an original image and each output image paired
        /// with it; DifferingEntry makes two exceptions: /Mask when both sides are streams, and
        /// /ColorSpace when the original has none.
        /// </summary>
        private static readonly string[] MatchedKeys = { "ColorSpace", "Decode", "ImageMask", "Intent", "Mask" };

        /// <summary>
        /// The pages whose original images were read: the keys of readyPages, including pages whose
        /// output images then proved unreadable.
        /// </summary>
        private readonly HashSet<int> pageNumbers;

        private readonly byte[] originalPdf;
        private readonly byte[] outputPdf;

        /// <summary>
        /// Only For builds an instance, after the comparison has run.
        /// </summary>
        private SampledImages(byte[] originalPdf, byte[] outputPdf, HashSet<int> pages, List<CheckFinding> findings)
            {
            this.originalPdf = originalPdf;
            this.outputPdf = outputPdf;
            this.pageNumbers = pages;
            Findings = findings;
            }

        /// <summary>The input, with each changed image and its soft mask blanked to a single sample.</summary>
        public byte[] OriginalPdf => originalPdf;

        /// <summary>The output, with each image paired to a changed original blanked to a single sample.</summary>
        public byte[] OutputPdf => outputPdf;

        /// <summary>What the sample comparison found on the pages it covers.</summary>
        public List<CheckFinding> Findings { get; }

        /// <summary>Whether the images of a page were read and compared here.</summary>
        public bool Covers(int page) => pageNumbers.Contains(page);

        /// <summary>
        /// Collects the images that a cleaning band overlaps, on pages that are neither whole nor rastered, pairs
        /// each with the transparent output images lined up over it and compares their samples outside the removed
        /// areas. Returns null where there is nothing to compare.
        /// </summary>
        public static SampledImages For(
            VerifyContext context, PageRange pages, PdfDocument pig, PdfDocument pigOut, QPdfDoc qpdf,
            System.Threading.CancellationToken ct)
            {
            // The cleaning bands, the visible box and the saved copies all come from the QPDF
            // side, so nothing is compared without it.
            if (qpdf == null)
                {
                return null;
            }

            // Decode each image once; the same XObject is drawn on more than one page.
            Dictionary<IndirectReference, ImageSamples> decoded
                = new Dictionary<IndirectReference, ImageSamples>();

            // Per page, the original's placed images and its cleaning bands; only pages whose
            // images read cleanly get an entry, and both later passes walk this map.
            var readyPages = new Dictionary<int, (List<PlacedImage> All, List<Quad> Bands)>();
            // References of original XObjects that some band overlaps on at least one page and
            // that decode to their declared size; once added, an XObject is compared on every
            // ready page that draws it.
            var changed = new HashSet<IndirectReference>();
            foreach (int pageNumber in pages.Pages())
                {
                ct.ThrowIfCancellationRequested();
                if (VerifyGeometry.Whole(context, pageNumber))
                    {
                    continue;
                }

                if (VerifyGeometry.RasterDpi(context, pageNumber) != null)
                    {
                    continue;
                }

                try
                    {
                    // Bands are computed before the images are read; a failure in either lands in
                    // the catch below and drops the page.
                    var bands = VerifyGeometry.CleaningBands(context, qpdf, pig, pageNumber);
                    var images = PageImages.Read(pig, pageNumber, out bool readable);
                    if (!readable)
                        {
                        continue; // can't tell what this page draws; the compare raster check has the whole page
                    }

                    readyPages[pageNumber] = (images, bands);
                    foreach (PlacedImage image in images)
                        {
                        // Inline images, XObjects already recorded, images no band touches and
                        // images that fail to decode are passed over. Decode caches a failed
                        // decode as null, so it is not retried on a later page.
                        if (image.XObject is not IndirectReference reference
                            || changed.Contains(reference)
                            || !bands.Any(b => b.Overlaps(image.Quad))
                            || Decode(pig, image, decoded) == null)
                            {
                            continue;
                        }

                        changed.Add(reference);
                        }
                    }
                catch (Exception ex) when (ex is not OperationCanceledException and not OutOfMemoryException)
                    {
                    // A page whose geometry overflows or whose images fail to read is left out of the sample check.
                    }
                }

            // No band touched a decodable image on any readable page, so no pages are reported as
            // covered.
            if (changed.Count == 0)
                {
                return null;
            }

            // Read the output's images on the same pages and pair each transparent one with the changed originals
            // it lines up with.
            var findings = new List<CheckFinding>();
            // Per page, each pairing of an original placement with an output placement, and the
            // output's top-left sample on the original's grid.
            var pairs = new Dictionary<int, List<(PlacedImage A, PlacedImage B, int X, int Y)>>();
            var outImages = new Dictionary<int, List<PlacedImage>>();
            // Output XObjects paired on at least one page; they are blanked in the saved output
            // and checked on every page for a pairing there.
            var outChanged = new HashSet<IndirectReference>();
            foreach (var page in readyPages)
                {
                int pageNumber = page.Key;
                var (images, bands) = page.Value;
                List<PlacedImage> drawn = PageImages.Read(pigOut, pageNumber, out bool readable);
                // The page stays in readyPages, so Covers still reports it, but it gets no pairs
                // entry and the second pass skips it.
                if (!readable)
                    {
                    findings.Add(new CheckFinding(
                        pageNumber, "unreadable", null,
                        "the output's images can't all be read to compare their samples"));
                    continue;
                    }

                outImages[pageNumber] = drawn;
                List<(PlacedImage, PlacedImage, int, int)> pagePairs = pairs[pageNumber] =
                    new List<(PlacedImage, PlacedImage, int, int)>();
                // Only output images drawn with transparency are paired. Each is tried against
                // every changed original on the page, so one output can pair with several
                // originals and one original with several outputs.
                foreach (PlacedImage o in drawn.Where(i => i.Transparency))
                    {
                    foreach (PlacedImage i in images.Where(p => p.XObject is { } r && changed.Contains(r)))
                        {
                        // AlignedAt succeeds only when the output maps onto whole samples inside
                        // the original one to one, with no scaling, rotation or flip.
                        if (AlignedAt(i, o) is { } offset)
                            {
                            pagePairs.Add((i, o, offset.X, offset.Y));
                            outChanged.Add(o.XObject!.Value);
                            }
                        }
                    }
                }

            // A cache for the output document, separate from the original's because the two files
            // number their objects independently.
            var outDecoded = new Dictionary<IndirectReference, ImageSamples>();
            foreach (var page in readyPages)
                {
                if (!pairs.TryGetValue(page.Key, out List<(PlacedImage A, PlacedImage B, int X, int Y)>? pairsOfPage))
                    {
                    continue; // unreadable above
                }

                ct.ThrowIfCancellationRequested();
                int pageNumber = page.Key;
                var (images, bands) = page.Value;
                List<PlacedImage> drawn = outImages[pageNumber];
                // The page's checks run as a callback through VerifyGeometry.PerPage, together
                // with the findings list and page number.
                VerifyGeometry.PerPage(findings, pageNumber, () =>
                    {
                    // An output image paired with some changed original, but not with any on this page.
                    foreach (PlacedImage o in drawn.Where(d => d.XObject is { } r && outChanged.Contains(r)
                        && !pairsOfPage.Any(p => ReferenceEquals(p.B, d))))
                        {
                        // The output XObject is paired with a changed original on some page, yet
                        // this drawing of it lines up with none here.
                        findings.Add(new CheckFinding(
                            pageNumber, "parity", o.Quad,
                            "an output image drawn transparent for its samples pairs with no original here"));
                        }

                    // Samples under the removed areas recorded for the page, or under its cleaning
                    // bands, may differ.
                    List<Quad> removed = VerifyGeometry.RemovedOn(context, pageNumber).Concat(bands).ToList();
                    // QPDF numbers pages from zero, so page 3 is index 2.
                    var box = qpdf.GetPage(pageNumber - 1).VisibleBox;
                    // The visible box as a quad: origin, then width and height.
                    Quad visible = Quad.FromRect(
                        (float)box.MinX, (float)box.MinY, (float)(box.MaxX - box.MinX), (float)(box.MaxY - box.MinY));
                    // A changed original is compared on every page it appears on, even where no
                    // band on that page touches it.
                    foreach (PlacedImage image in images.Where(i => i.XObject is { } r && changed.Contains(r)))
                        {
                        // Pairs are picked by placement identity, not by XObject, so each drawing
                        // of the image is matched only with outputs aligned to that drawing.
                        string? change = PairMismatch(
                            pig, pigOut, image,
                            pairsOfPage.Where(p => ReferenceEquals(p.A, image)).Select(p => (p.B, p.X, p.Y)).ToList(),
                            removed, visible, decoded, outDecoded, ct);
                        if (change != null)
                            {
                            findings.Add(new CheckFinding(pageNumber, "parity", image.Quad, change));
                            }
                        }
                    });
                }

            // The original copy blanks every changed original XObject, and the output copy every
            // output XObject paired with one.
            return new SampledImages(
                Save(context.Original.Path, changed), Save(context.Output.Path, outChanged),
                new HashSet<int>(readyPages.Keys), findings);
            }

        /// <summary>
        /// Where the output image's samples fall on the original's sample grid, if they land one to one on whole
        /// samples inside it.
        /// </summary>
        private static (int X, int Y)? AlignedAt(PlacedImage original, PlacedImage output)
            {
            // An image with no unit-to-user matrix, or an original whose matrix cannot be
            // inverted, can't be placed on a sample grid.
            if (original.UnitToUser is not Affine originalToUser
                || output.UnitToUser is not Affine outputToUser
                || originalToUser.Inverse() is not Affine userToOriginal)
                {
                return null;
                }

            // Composes output sample space to output unit square (rows counted down from the top,
            // hence the y flip), then to user space, back to the original's unit square, and up to
            // its sample grid.
            Affine map = new Affine(1d / output.Width, 0d, 0d, -1d / output.Height, 0d, 1d)
                .Then(outputToUser)
                .Then(userToOriginal)
                .Then(new Affine(original.Width, 0d, 0d, -original.Height, 0d, original.Height));
            // E and F are where the output's top-left corner lands; rounded, they are the
            // candidate whole-sample offset.
            double x = Math.Round(map.E);
            double y = Math.Round(map.F);
            var (rightX, rightY) = map.Apply(output.Width, 0d);
            var (bottomX, bottomY) = map.Apply(0d, output.Height);
            // The origin, right and bottom corners must land within 0.01 of a pure translation.
            // Example: a 20×10 output at (30, 5) needs right = (50, 5) and bottom = (30, 15).
            if (!Near(map.E, x) || !Near(map.F, y)
                || !Near(rightX, x + output.Width) || !Near(rightY, y)
                || !Near(bottomX, x) || !Near(bottomY, y + output.Height))
                {
                return null;
                }

            // The whole output rectangle must lie in the original; a 20×10 output at (30, 5) fits
            // a 100×50 original since 50 ≤ 100 and 15 ≤ 50.
            if (x < 0d || y < 0d || x + output.Width > original.Width || y + output.Height > original.Height)
                {
                return null;
                }

            return ((int)x, (int)y);
            }

        /// <summary>
        /// Returns the first problem with one original placement: a mismatch in any paired output,
        /// or else a visible, unremoved sample that no paired output draws.
        /// </summary>
        private static string PairMismatch(
            PdfDocument pig, PdfDocument pigOut, PlacedImage image, List<(PlacedImage Image, int X, int Y)> pairs,
            List<Quad> removed, Quad visible, Dictionary<IndirectReference, ImageSamples> decoded,
            Dictionary<IndirectReference, ImageSamples> outDecoded, CancellationToken ct)
            {
            int width = image.Width;
            int height = image.Height;
            // Cached from the first pass; any placement here is of a changed XObject, which
            // decoded to this size there.
            ImageSamples samples = Decode(pig, image, decoded);
            Affine unitToUser = image.UnitToUser.Value;
            // Flags from ImageEncoder.Cells for the original's samples that the removed areas
            // reach through the image's matrix.
            bool[] removedCells = ImageEncoder.Cells(width, height, unitToUser, removed, ct);
            bool[] covered = new bool[width * height];
            foreach (var (output, x, y) in pairs)
                {
                for (int row = 0; row < output.Height; row++)
                    {
                    // Marks the output's rectangle row by row; AlignedAt kept it inside the grid,
                    // so each span stays in range.
                    covered.AsSpan((y + row) * width + x, output.Width).Fill(true);
                    }

                // The first failing pair ends the check; later pairs of this placement are not
                // looked at.
                string mismatch = OutputMismatch(
                    pig, pigOut, image, samples, output, x, y, removedCells, removed, outDecoded, ct);
                if (mismatch != null)
                    {
                    return mismatch;
                    }
                }

            // The sample rectangle that the visible box reaches, as column, row, width and height.
            var bounds = ImageEncoder.Bounding(width, height, unitToUser, visible);
            for (int row = bounds.Item2; row < bounds.Item2 + bounds.Item4; row++)
                {
                ct.ThrowIfCancellationRequested();
                for (int column = bounds.Item1; column < bounds.Item1 + bounds.Item3; column++)
                    {
                    // With no pairs at all, the first visible unremoved sample fails here, so the
                    // original must be fully redrawn outside the removed areas.
                    if (!removedCells[row * width + column] && !covered[row * width + column])
                        {
                        return $"image sample ({column}, {row}) the visible box shows is drawn by no output image";
                        }
                    }
                }

            return null;
            }

        /// <summary>
        /// Compares one output with the rectangle of the original it covers at (x, y):
        /// decodability, sample format, dictionary entries, samples outside removed cells, then
        /// masks.
        /// </summary>
        private static string OutputMismatch(
            PdfDocument pig, PdfDocument pigOut, PlacedImage image, ImageSamples samples, PlacedImage output,
            int x, int y, bool[] removedCells, List<Quad> removed,
            Dictionary<IndirectReference, ImageSamples> outDecoded, CancellationToken ct)
            {
            ImageSamples outSamples = Decode(pigOut, output, outDecoded);
            if (outSamples == null)
                {
                return "an output image drawn over the original's can't be decoded";
                }

            if (outSamples.Comps != samples.Comps || outSamples.Bpc != samples.Bpc)
                {
                return $"an output image has {outSamples.Comps}×{outSamples.Bpc}-bit samples where the original has {samples.Comps}×{samples.Bpc}-bit";
                }

            string entry = DifferingEntry(pig, image.Dict, pigOut, output.Dict);
            if (entry != null)
                {
                return "an output image's /" + entry + " differs from the original's";
                }

            // Removed flags and original samples cut to the output's rectangle, so both line up
            // with the output's own grid.
            bool[] removedHere = ImageEncoder.Crop(removedCells, image.Width, x, y, output.Width, output.Height);
            ImageSamples originalHere = samples.Crop(x, y, output.Width, output.Height);
            IReadOnlyList<string> filters = ImageCodec.FilterNames(output.Dict);
            // Only the last filter is checked, as it is the one applied first on encoding.
            bool outputIsJpeg = filters != null && filters.Count >= 1 && filters[filters.Count - 1] == "DCTDecode";
            // For a DCTDecode output, skipped cells are grown with a block size of 8, JPEG's block
            // size; otherwise with 1.
            bool[] skipped = ImageEncoder.GrowToBlocks(removedHere, output.Width, output.Height, outputIsJpeg ? 8 : 1, ct);
            // Any difference outside the skipped cells fails unless a JPEG original explains it.
            if (FirstDifference(outSamples, originalHere, skipped, 0, ct) is { } at)
                {
                // A JPEG original re-encoded as the output was may differ by its compression alone.
                bool explained = false;
                filters = ImageCodec.FilterNames(image.Dict);
                if (filters != null && filters.Count >= 1 && filters[filters.Count - 1] == "DCTDecode")
                    {
                    // Re-encodes the original's rectangle with ImageEncoder.Encode and decodes it
                    // with the output's dictionary.
                    ImageSamples reencoded = ImageCodec.Decode(
                        Resolved(pigOut, output.Dict), ImageEncoder.Encode(originalHere, true, image.Bytes).Item1);
                    if (reencoded != null)
                        {
                        // Both must hold: the output equals the re-encoding exactly, and the
                        // re-encoding stays within 24 of the original's samples in each component.
                        explained = FirstDifference(outSamples, reencoded, skipped, 0, ct) == null
                            && FirstDifference(reencoded, originalHere, skipped, 24, ct) == null;
                        }
                    }

                if (!explained)
                    {
                    return $"output image sample ({at.X}, {at.Y}), at ({at.X + x}, {at.Y + y}) in the original's, changed outside every removed area";
                    }
                }

            foreach (string key in MaskKeys)
                {
                // Presence compares only stream-valued entries, so an array-valued /Mask was
                // already compared as a token in DifferingEntry.
                var (hadMask, originalMask) = MaskSamples(pig, image.Dict, key);
                var (hasMask, outputMask) = MaskSamples(pigOut, output.Dict, key);
                if (hadMask != hasMask)
                    {
                    return "an output image " + (hasMask ? "gained" : "lost") + " its /" + key;
                    }

                if (!hadMask)
                    {
                    continue;
                    }

                if (originalMask == null || outputMask == null)
                    {
                    return "an image's /" + key + " can't be decoded to compare it";
                    }

                // A mask on the image's own grid is compared at the output's offset. Otherwise
                // only a whole-image output at (0, 0) with a mask of the original mask's size
                // lines up.
                bool sameGrid = originalMask.Width == image.Width && originalMask.Height == image.Height;
                int left = sameGrid ? x : 0;
                int top = sameGrid ? y : 0;
                bool linesUp = sameGrid
                    ? outputMask.Width == output.Width && outputMask.Height == output.Height
                    : x == 0 && y == 0 && outputMask.Width == originalMask.Width && outputMask.Height == originalMask.Height;
                if (!linesUp)
                    {
                    return "an output image's /" + key + " doesn't line up with the original's";
                    }

                // A mask on another grid gets its removed flags recomputed on its own grid through
                // the image's matrix.
                bool[] maskSkipped = sameGrid
                    ? removedHere
                    : ImageEncoder.Cells(originalMask.Width, originalMask.Height, image.UnitToUser.Value, removed, ct);
                if (FirstDifference(
                        outputMask, originalMask.Crop(left, top, outputMask.Width, outputMask.Height), maskSkipped, 0, ct)
                    is { } maskAt)
                    {
                    return $"/{key} sample ({maskAt.X}, {maskAt.Y}) changed outside every removed area";
                    }
                }

            return null;
            }

        /// <summary>The first sample, outside the skipped cells, where a component differs by more than the tolerance.</summary>
        private static (int X, int Y)? FirstDifference(
            ImageSamples a, ImageSamples b, bool[] skipped, int tolerance, CancellationToken ct)
            {
            for (int row = 0; row < a.Height; row++)
                {
                ct.ThrowIfCancellationRequested();
                // A row whose bytes match outright can't hold a difference, so its samples are not
                // unpacked.
                if (a.Data.AsSpan(row * a.RowBytes, a.RowBytes).SequenceEqual(b.Data.AsSpan(row * b.RowBytes, b.RowBytes)))
                    {
                    continue;
                    }

                for (int column = 0; column < a.Width; column++)
                    {
                    if (skipped[row * a.Width + column])
                        {
                        continue;
                        }

                    for (int component = 0; component < a.Comps; component++)
                        {
                        if (Math.Abs(a.Get(column, row, component) - b.Get(column, row, component)) > tolerance)
                            {
                            return (column, row);
                            }
                        }
                    }
                }

            return null;
            }

        /// <summary>
        /// Returns the first of MatchedKeys whose value differs between the resolved dictionaries,
        /// or null when all agree.
        /// </summary>
        private static string DifferingEntry(PdfDocument pig, DictionaryToken dict, PdfDocument pigOut, DictionaryToken outDict)
            {
            DictionaryToken original = Resolved(pig, dict);
            DictionaryToken output = Resolved(pigOut, outDict);
            foreach (string key in MatchedKeys)
                {
                IToken before = original.Data.GetValueOrDefault(key);
                IToken after = output.Data.GetValueOrDefault(key);
                // Two mask streams are compared as decoded samples in OutputMismatch instead.
                if (key == "Mask" && before is StreamToken && after is StreamToken)
                    {
                    continue;
                    }

                // An original without /ColorSpace accepts whatever the output has there.
                if (key == "ColorSpace" && before == null)
                    {
                    continue;
                    }

                if (!SameToken(pig, before, pigOut, after, 0))
                    {
                    return key;
                    }
                }

            return null;
            }

        private static bool SameToken(PdfDocument pig, IToken a, PdfDocument pigOut, IToken b, int depth)
            {
            // Nesting deeper than 8 levels counts as different, which bounds the recursion.
            if (depth > 8)
                {
                return false;
                }

            switch (a)
                {
                case null:
                    return b == null;
                case NullToken:
                    return b is NullToken;
                case NameToken name:
                    return b is NameToken otherName && name.Data == otherName.Data;
                case NumericToken number:
                    // Numbers compare by value, so 1 and 1.0 are equal.
                    return b is NumericToken otherNumber && number.Double == otherNumber.Double;
                case BooleanToken flag:
                    return b is BooleanToken otherFlag && flag.Data == otherFlag.Data;
                case StringToken text:
                    return b is StringToken otherText && text.GetBytes().AsSpan().SequenceEqual(otherText.GetBytes());
                case HexToken hex:
                    return b is HexToken otherHex && hex.Bytes.SequenceEqual(otherHex.Bytes);
                case ArrayToken array:
                    return b is ArrayToken otherArray
                        && array.Data.Count == otherArray.Data.Count
                        && array.Data.Zip(otherArray.Data).All(p => SameToken(pig, p.First, pigOut, p.Second, depth + 1));
                // Streams are equal when their decoded bytes and descriptive entries match, so
                // different filters or lengths don't count; a stream that can't be decoded never
                // matches.
                case StreamToken stream:
                    {
                    if (b is not StreamToken otherStream)
                        {
                        return false;
                        }

                    byte[] data = ImageCodec.DecodeStream(stream);
                    if (data == null)
                        {
                        return false;
                        }

                    byte[] otherData = ImageCodec.DecodeStream(otherStream);
                    return otherData != null
                        && data.AsSpan().SequenceEqual(otherData)
                        && SameEntries(
                            pig, Resolved(pig, stream.StreamDictionary),
                            pigOut, Resolved(pigOut, otherStream.StreamDictionary), depth);
                    }
                case DictionaryToken dictionary:
                    return b is DictionaryToken otherDictionary && SameEntries(pig, dictionary, pigOut, otherDictionary, depth);
                // Any other token kind, such as an unresolved reference, counts as different.
                default:
                    return false;
                }
            }

        private static bool SameEntries(PdfDocument pig, DictionaryToken dict, PdfDocument pigOut, DictionaryToken otherDict, int depth)
            {
            // Key sets must match in ordinal order before each value is compared one level deeper.
            return DescriptiveKeys(dict).SequenceEqual(DescriptiveKeys(otherDict))
                && DescriptiveKeys(dict).All(k => SameToken(pig, dict.Data[k], pigOut, otherDict.Data[k], depth + 1));
            }

        /// <summary>
        /// Decodes a referenced image once per document. A decode whose size differs from the
        /// placement's Width and Height is cached as null, and callers pass only images drawn
        /// through a reference.
        /// </summary>
        private static ImageSamples Decode(PdfDocument doc, PlacedImage image, Dictionary<IndirectReference, ImageSamples> cache)
            {
            IndirectReference reference = image.XObject.Value;
            if (!cache.TryGetValue(reference, out ImageSamples samples))
                {
                ImageSamples read = ImageCodec.Decode(Resolved(doc, image.Dict), image.Bytes);
                samples = read != null && read.Width == image.Width && read.Height == image.Height ? read : null;
                cache[reference] = samples;
                }

            return samples;
            }

        private static DictionaryToken Resolved(PdfDocument doc, DictionaryToken dict)
            {
            // The resolved value is cast to a dictionary.
            return (DictionaryToken)ImageRedaction.Resolve(doc, dict, 0, false);
            }

        /// <summary>Whether the image has a mask stream under the key, and its decoded samples if it can be read.</summary>
        private static (bool Present, ImageSamples Samples) MaskSamples(PdfDocument doc, DictionaryToken dict, string key)
            {
            if (Resolved(doc, dict).Data.GetValueOrDefault(key) is not StreamToken stream)
                {
                return (false, null);
                }

            // The mask is decoded with its own resolved dictionary and raw data.
            return (true, ImageCodec.Decode(Resolved(doc, stream.StreamDictionary), stream.Data.ToArray()));
            }

        /// <summary>The stored file, with each referenced image and its soft mask replaced by a blank one-sample image.</summary>
        private static byte[] Save(string path, IEnumerable<IndirectReference> references)
            {
            // Works from the stored file's bytes; references that don't resolve to a stream are
            // left as they are.
            using (QPdfDoc doc = QPdfDoc.Load(new MemoryStream(StoredFile.ReadAllBytes(path)), null, null, null))
                {
                foreach (IndirectReference reference in references)
                    {
                    if (doc.GetObject((int)reference.ObjectNumber, reference.Generation) is QPdfStream stream)
                        {
                        // Blanking strips every key, so any earlier /SMask, /Mask or /Decode goes;
                        // a new blank stream is then set as /SMask.
                        Blank(doc, stream, 0);
                        QPdfStream mask = doc.CreateStream(Array.Empty<byte>());
                        Blank(doc, mask, 0);
                        stream.GetDict().ReplaceKey("/SMask", mask);
                        }
                    }

                using (var output = new MemoryStream())
                    {
                    doc.Save(output, false, null, false);
                    return output.ToArray();
                    }
                }
            }

        /// <summary>
        /// Turns the stream into a 1×1 DeviceGray 8-bit image of the given sample, Flate-encoded.
        /// </summary>
        private static void Blank(QPdfDoc doc, QPdfStream stream, byte value)
            {
            QPdfDict dict = stream.GetDict();
            // The keys are copied to a list first so removing them doesn't disturb the
            // enumeration.
            foreach (string key in dict.GetKeys().ToList())
                {
                dict.RemoveKey(key);
                }

            stream.ReplaceRawData(PdfFilters.Encode(new byte[] { value }, ["/FlateDecode"]), "/FlateDecode");
            dict.ReplaceKey("/Type", doc.CreateName("/XObject"));
            dict.ReplaceKey("/Subtype", doc.CreateName("/Image"));
            dict.ReplaceKey("/Width", doc.CreateInteger(1L));
            dict.ReplaceKey("/Height", doc.CreateInteger(1L));
            dict.ReplaceKey("/ColorSpace", doc.CreateName("/DeviceGray"));
            dict.ReplaceKey("/BitsPerComponent", doc.CreateInteger(8L));
            }

        internal static bool Near(double a, double b)
            {
            // An absolute tolerance of 0.01; AlignedAt uses it to accept a corner as landing on a
            // whole sample.
            return Math.Abs(a - b) <= 0.01;
            }

        /// <summary>The keys that describe the samples rather than their encoding, in ordinal order.</summary>
        internal static IEnumerable<string> DescriptiveKeys(DictionaryToken d)
            {
            // Sorting makes the key sets comparable with SequenceEqual whatever order the
            // dictionary stores them in.
            return d.Data.Keys
                .Where(k => !(k == "Length" || k == "Filter" || k == "DecodeParms"))
                .Order(StringComparer.Ordinal);
            }
        }
    }
