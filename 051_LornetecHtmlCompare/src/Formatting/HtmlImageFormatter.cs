/*
 * Marks changed images as inserted or deleted, removes those marks, and reads the change type back
 * from a marked image. In EmailBodyClassic mode the mark is a revision attribute plus a coloured
 * CSS border. In TaskPane and EmailBodyNew mode a data-URI image is decoded, a coloured frame is
 * drawn into its pixels, and the change type and frame width are written to the image metadata
 * before it is re-encoded. The removal and restore paths choose between the two forms by whether
 * the revision attribute is present. An optional cache, looked up by the base64 payload, keeps
 * encoded variants per change type and width, and remembers payloads that failed to decode so they
 * are not parsed again.
 */
#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using SixLabors.ImageSharp.Formats.Png;

namespace Lornetec.Html.Compare.Formatting
{
    /// <summary>
    /// Adds revision formatting to images
    /// </summary>
    internal class HtmlImageFormatter(
        RedlineSettings redlineSettings,
        LayoutOptimisation layoutOptimisation,
        ImageVariantCache? cache = null)
        : IElementRedlineFormatter<HtmlImage?>
    {
        public void ApplyRedlineFormatting(HtmlImage? image)
        {
            // The null-forgiving operator means callers must pass a non-null image. Unchanged
            // images get no mark at all.
            if (image!.ChangeType == ChangeType.Unchanged)
            {
                return;
            }

            // Layout values not listed here fall through and leave the image untouched.
            switch (layoutOptimisation)
            {
                case LayoutOptimisation.EmailBodyClassic:
                    ApplyRedlineFormattingToAttributes(image);
                    break;
                case LayoutOptimisation.TaskPane:
                case LayoutOptimisation.EmailBodyNew:
                    ApplyRedlineFormattingToImage(image);
                    break;
            }
        }

        private void ApplyRedlineFormattingToAttributes(HtmlImage image)
        {
            // The border colour is the text colour that the redline settings give this change
            // type, and that colour is asserted to be present.
            var color = redlineSettings
                .ResolveTextStyle(image.ChangeType)
                .AssertNotNull()
                .TextColor
                .AssertHasValue();

            // The stored enum name lets RestoreChangeTypeFromAttributes parse the change type
            // back. Its presence also routes RemoveRedlineFormatting and RestoreChangeType to the
            // attribute path.
            image.Attributes["lornetec_revision"] = image.ChangeType.ToString();
            image.Style.AddBorder(4, "solid", color);
        }

        private void ApplyRedlineFormattingToImage(HtmlImage image)
        {
            // Only sources of the form data:<type>;base64,<payload> are framed; any other src is
            // left as it is.
            if (image.Src == null || !SrcData.IsSrcDataUri(image.Src, out var srcData))
            {
                return;
            }

            // A variant cached for this exact payload, change type and display width is reused
            // without decoding anything.
            var variants = cache?.GetOrCreate(srcData.Base64);
            var resized = variants?.Get(image.ChangeType, image.Width);
            if (resized is not null)
            {
                image.Src = new SrcData("image/png", resized).ToString();
                return;
            }

            // If decoding failed now or on an earlier call, the image gets the attribute border
            // instead. The failure is recorded so later calls skip the parse.
            if (variants?.DecodeFailed == true || !TryReadPngImage(srcData.Base64, out var sourceImage))
            {
                variants?.MarkDecodeFailed();
                ApplyRedlineFormattingToAttributes(image);
                return;
            }

            using (sourceImage)
            {
                // The incoming payload is cached under the change type in its own metadata. A
                // plain source with no revision metadata becomes the Unchanged variant, which the
                // removal path can later return straight from the cache.
                StoreVariant(variants, srcData, sourceImage, image.Width);

                var color = redlineSettings
                    .ResolveTextStyle(image.ChangeType)
                    .AssertNotNull()
                    .TextColor
                    .AssertHasValue();

                // Add frame around image
                sourceImage.AddMetadata("lornetec_revision", image.ChangeType.ToString());
                // The ratio of pixel width to display width makes the frame look about 4 display
                // pixels wide. For example, an 800 px image shown at width 200 gives scale 4.0 and
                // a 16 px frame, and 300 px shown at 200 gives 1.5 and 6 px. A missing or zero
                // width gives 4 px.
                var displayScale = image.Width is null or 0 ? 1.0 : (double)sourceImage.Width / image.Width.Value;
                var intendedFrameWidth = (int)(4 * displayScale);
                // AddFrame returns a separate image: it is disposed in the finally block, and the
                // source is disposed by the using block.
                var framedImage = sourceImage.AddFrame(color, intendedFrameWidth);

                try
                {
                    // The frame width is recorded so removal can strip the same number of pixels
                    // even if the display width has changed since.
                    framedImage.AddMetadata("lornetec_frame_width", intendedFrameWidth.ToString(CultureInfo.InvariantCulture));
                    framedImage.AddMetadata("lornetec_revision", image.ChangeType.ToString());

                    // Encode back to src
                    var encoded = new SrcData("image/png", framedImage.ToBase64());
                    // The framed result is cached under this change type and width, so a repeat
                    // call for the same payload skips decoding.
                    StoreChangeTypeVariant(variants, encoded, image.ChangeType, image.Width);
                    image.Src = encoded.ToString();
                }
                finally
                {
                    framedImage?.Dispose();
                }
            }
        }

        public void RemoveRedlineFormatting(HtmlImage? image)
        {
            if (image!.ChangeType == ChangeType.Unchanged)
            {
                return;
            }

            // The attribute decides the path, not the current layout mode, so an image marked in
            // classic mode is unmarked the same way.
            if (image.Attributes["lornetec_revision"] != null)
            {
                RemoveRedlineFormattingFromAttributes(image);
            }
            else
            {
                RemoveRedlineFormattingFromImage(image);
            }
        }

        private static void RemoveRedlineFormattingFromAttributes(HtmlImage image)
        {
            image.Attributes.Remove("lornetec_revision");
            // PopBorder takes off the border that AddBorder added.
            image.Style.PopBorder();
        }

        private void RemoveRedlineFormattingFromImage(HtmlImage image)
        {
            if (image.Src == null || !SrcData.IsSrcDataUri(image.Src, out var srcData))
            {
                return;
            }

            var variants = cache?.GetOrCreate(srcData.Base64);
            // Unchanged variants are stored without a width, so the lookup passes null.
            var resized = variants?.Get(ChangeType.Unchanged, null);
            if (resized is not null)
            {
                image.Src = new SrcData("image/png", resized).ToString();
                return;
            }

            // Negative cached: nothing more to decode for this payload.
            // The original src survives and the renderer falls back to it.
            if (variants?.DecodeFailed == true)
            {
                return;
            }

            if (!TryReadPngImage(srcData.Base64, out var rawImage))
            {
                variants?.MarkDecodeFailed();
                return;
            }

            // framedImage is the same object as rawImage, so the finally block disposes the
            // decoded image.
            var framedImage = rawImage;
            try
            {
                // The framed payload is cached under its metadata change type and width, so a
                // later apply for this payload can reuse it.
                StoreVariant(variants, srcData, framedImage, image.Width);

                // Remove added metadata
                framedImage.RemoveMetadata("lornetec_revision");
                // The colour must be the one used when framing, so RemoveFrame can find the frame
                // pixels.
                var color = redlineSettings
                    .ResolveTextStyle(image.ChangeType)
                    .AssertNotNull()
                    .TextColor
                    .AssertHasValue();
                
                var storedWidth = framedImage.GetMetadata("lornetec_frame_width");
                // A missing or unparsable stored width passes null to RemoveFrame.
                int? intendedFrameWidth = !storedWidth.IsNullOrEmpty() && int.TryParse(storedWidth, out var width)
                    ? width
                    : null;

                framedImage.RemoveFrame(color, intendedFrameWidth);
                framedImage.RemoveMetadata("lornetec_frame_width");

                // Encode back to src
                var encoded = srcData with { Base64 = framedImage.ToBase64() };
                // The unframed result becomes the width-independent Unchanged variant.
                StoreChangeTypeVariant(variants, encoded, ChangeType.Unchanged);
                image.Src = encoded.ToString();
            }
            finally
            {
                framedImage?.Dispose();
            }
        }

        public void RestoreChangeType(HtmlImage? image)
        {
            // Images without a src keep whatever change type they already have.
            if (image!.Src is null)
            {
                return;
            }

            if (image.Attributes["lornetec_revision"] != null)
            {
                RestoreChangeTypeFromAttributes(image);
            }
            else
            {
                RestoreChangeTypeFromImage(image);
            }
        }

        private static void RestoreChangeTypeFromAttributes(HtmlImage image)
        {
            var changeTypeString = image.Attributes["lornetec_revision"];
            if (changeTypeString is null)
            {
                return;
            }

            // A value that does not parse as a ChangeType leaves the image's change type
            // unchanged.
            if (!changeTypeString.TryParseDefined(out ChangeType changeType))
            {
                return;
            }

            image.SetChangeType(changeType);
        }

        private void RestoreChangeTypeFromImage(HtmlImage image)
        {
            if (image.Src is null || !SrcData.IsSrcDataUri(image.Src, out var srcData))
            {
                return;
            }

            var variants = cache?.GetOrCreate(srcData.Base64);

            // Negative cached: the bytes cannot be parsed regardless of
            // which key we ask about, so treat the change type as
            // Unchanged without re-running the PNG parse.
            if (variants?.DecodeFailed == true)
            {
                // Undecodable images are treated as Unchanged, the same result as a fresh parse
                // failure below.
                image.SetChangeType(ChangeType.Unchanged);
                return;
            }

            if (!TryReadPngImage(srcData.Base64, out var rawImage))
            {
                variants?.MarkDecodeFailed();
                image.SetChangeType(ChangeType.Unchanged);
                return;
            }

            using (rawImage)
            {
                var revision = rawImage.GetMetadata("lornetec_revision");
                // An image with no revision metadata, such as an unmarked source, counts as
                // Unchanged.
                var changeType = revision != null && revision.TryParseDefined(out ChangeType parsed)
                    ? parsed
                    : ChangeType.Unchanged;

                image.SetChangeType(changeType);
            }
        }

        // Records the source payload as the cached variant for the change
        // type stored in the decoded image's metadata.
        private static void StoreVariant(
            ImageVariants? variants,
            SrcData source,
            PngImage decoded,
            int? width)
        {
            if (variants is null)
            {
                return;
            }

            // The property pattern binds the metadata only when it is not null before parsing it.
            var changeType = decoded.GetMetadata("lornetec_revision") is { } revision &&
                             revision.TryParseDefined(out ChangeType parsed)
                ? parsed
                : ChangeType.Unchanged;

            // The width is cleared so the key matches the Unchanged lookup in
            // RemoveRedlineFormattingFromImage.
            if (changeType == ChangeType.Unchanged)
            {
                width = null;
            }

            variants.Set(changeType, width, source.Base64);
        }

        // Records an encoded payload as the cached variant for the given
        // change type; Unchanged variants are not keyed by width.
        private static void StoreChangeTypeVariant(
            ImageVariants? variants,
            SrcData encoded,
            ChangeType changeType,
            int? width = null)
        {
            if (changeType == ChangeType.Unchanged)
            {
                width = null;
            }

            variants?.Set(changeType, width, encoded.Base64);
        }

        // Decodes embedded image bytes of any supported format.
        //
        // Returns false on the corrupt-input set of failures: a
        // CRC/decoding error (InvalidImageContentException), an unknown
        // format (UnknownImageFormatException), malformed base64
        // (FormatException). System.Exception is the outer backstop so an
        // unexpected exception type can't break the comparison pipeline —
        // we log, fall through to the original-src fallback, and keep the
        // document readable.
        private static bool TryReadPngImage(string base64, out PngImage img)
        {
            try
            {
                // Any format this call can read is accepted, not just PNG.
                img = PngImage.FromBase64AnyFormat(base64);
                return true;
            }
            catch (SixLabors.ImageSharp.InvalidImageContentException ex)
            {
                Log.Warn("Skipping corrupt embedded image (CRC/content error)", ex);
            }
            catch (SixLabors.ImageSharp.UnknownImageFormatException ex)
            {
                Log.Warn("Skipping embedded image with unknown format", ex);
            }
            catch (FormatException ex)
            {
                Log.Warn("Skipping embedded image with malformed base64", ex);
            }
            catch (Exception ex)
            {
                Log.Warn("Skipping embedded image with unexpected decode failure", ex);
            }

            // On failure img holds null, and callers only use it when the method returns true.
            img = null!;
            return false;
        }

        /// <summary>
        /// This is the separator shared by IsSrcDataUri to split the URI at its parameter
        /// separator.
        /// </summary>
        private static readonly char[] srcDataSplitter = [';'];

        private record SrcData(string ContentType, string Base64)
        {
            private const string SrcDataPrefix = "data:";
            private const string Base64Prefix = "base64,";

            public override string ToString()
            {
                // This rebuilds the data URI, so a value produced by IsSrcDataUri turns back into
                // the same text.
                return $"{SrcDataPrefix}{ContentType};{Base64Prefix}{Base64}";
            }

            public static bool IsSrcDataUri(
                string s,
                [NotNullWhen(true)] out SrcData? srcData)
            {
                srcData = null;
                // Empty pieces are dropped and exactly two pieces are required, so a URI with
                // extra parameters such as a charset is rejected. For example,
                // "data:image/png;base64,AAA" splits into "data:image/png" and "base64,AAA",
                // giving ContentType "image/png" and Base64 "AAA".
                string[] parts = s.Split(srcDataSplitter, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length != 2)
                {
                    return false;
                }

                if (!parts[0]
                    .StartsWith(SrcDataPrefix, StringComparison.Ordinal))
                {
                    return false;
                }

                if (!parts[1]
                    .StartsWith(Base64Prefix, StringComparison.Ordinal))
                {
                    return false;
                }

                srcData = new SrcData(
                    parts[0].Substring(SrcDataPrefix.Length),
                    parts[1].Substring(Base64Prefix.Length));
                return true;
            }
        }

        /// <summary>
        /// The logger is named after the declaring type and is used for the decode warnings in
        /// TryReadPngImage.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
