/*
 * Wraps an ImageSharp Rgba32 image loaded from a file or from base64 in any format, and always
 * re-encodes it as PNG base64. It reads, adds and removes PNG text metadata entries by keyword. It
 * can surround the image with a solid frame or crop one off again. AddFrame returns a new instance
 * and leaves this one untouched, while RemoveFrame crops in place. Each instance owns its image
 * and releases it in Dispose, so callers must dispose both the original and any framed copy.
 */
#pragma warning disable

namespace Lornetec.Html.Compare.Utils
{
    using Lornetec.Utilities.NetStandard;
    using SixLabors.ImageSharp;
    using SixLabors.ImageSharp.Formats.Png;
    using SixLabors.ImageSharp.PixelFormats;
    using SixLabors.ImageSharp.Processing;
    using System.Drawing;
    using System.Linq;
    using System;
    using System.IO;

    using SixLabors.ImageSharp.Formats.Png.Chunks;

    using Color = System.Drawing.Color;

    internal class PngImage : IDisposable
    {
        private readonly Image<Rgba32> img;

        private PngImage(Image<Rgba32> img)
        {
            this.img = img;
        }

        public static PngImage FromPath(Utilities.NetStandard.Files.FilePath path)
        {
            return new PngImage(
                Image.Load<Rgba32>((string)path));
        }

        /// <remarks>
        /// ImageSharp will decode the correct format. We only consider PNG images in
        /// our diffs, but images may be encoded with another format.
        /// </remarks>
        public static PngImage FromBase64AnyFormat(string base64)
        {
            return new PngImage(
                Image.Load<Rgba32>(Convert.FromBase64String(base64))
            );
        }

        public int Width => img.Width;

        public int Height => img.Height;

        public string ToBase64()
        {
            using var stream = new MemoryStream();
            // The output is always PNG, whatever format the input was in, so the text metadata is
            // written as PNG text chunks.
            img.Save(stream, new PngEncoder());
            return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Gives the value of the first entry with this keyword, or null if none matches.
        /// </summary>
        public string? GetMetadata(string key)
        {
            return
                img.Metadata
                    .GetPngMetadata()
                    .TextData
                    .Where(data => data.Keyword == key)
                    .Select(data => data.Value)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Appends without replacing an entry that has the same keyword. Call RemoveMetadata first
        /// to keep only one value.
        /// </summary>
        public void AddMetadata(string key, string value)
        {
            var data = new PngTextData(keyword: key,
                value: value, languageTag: string.Empty,
                translatedKeyword: string.Empty);
            img.Metadata.GetPngMetadata().TextData.Add(data);
        }

        public void RemoveMetadata(string key)
        {
            var chunks = img.Metadata.GetPngMetadata().TextData;

            // Walking backwards keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (var i = chunks.Count - 1; i >= 0; i--)
            {
                if (chunks[i].Keyword == key)
                {
                    chunks.RemoveAt(i);
                }
            }
        }

        public PngImage AddFrame(Color color, int size)
        {
            var frameColor = SixLabors.ImageSharp.Color.FromPixel(new Rgb24(
                r: color.R,
                g: color.G,
                b: color.B));

            // For example, a 100x50 image with size 5 becomes 110x60.
            var framedImg = new Image<Rgba32>(
                width: img.Width + 2 * size,
                height: img.Height + 2 * size);

            framedImg.Mutate(ctx =>
            {
                // The background fills the whole canvas with the frame colour, then the original
                // is drawn fully opaque at offset (size, size).
                ctx
                .BackgroundColor(frameColor)
                .DrawImage(img, new SixLabors.ImageSharp.Point(
                   size, size), 1);
            });

            return new PngImage(framedImg);
        }

        public void RemoveFrame(Color color, int? width)
        {
            // With no width given, the frame is measured on the image's middle row.
            width ??= CountFrameWidth(img, color);

            // The margin is capped at half the smaller side so the crop size cannot go negative.
            // For example, a 110x60 image with width 5 is cropped back to 100x50.
            var margin = Math.Min(width.Value,
                Math.Min(img.Width, img.Height) / 2);

            img.Mutate(ctx =>
            {
                ctx.Crop(new SixLabors.ImageSharp.Rectangle(
                    x: margin,
                    y: margin,
                    width: img.Width - 2 * margin,
                    height: img.Height - 2 * margin
                ));
            });
        }

        private static int CountFrameWidth(Image<Rgba32> img, Color c)
        {
            var frameColor = new Rgba32(c.R, c.G, c.B);
            var y = img.Height / 2;
            for (var x = 0; x < img.Width; x++)
            {
                // Only an exact pixel match counts, so any differing pixel, including one with a
                // different alpha, ends the frame.
                if (!img[x, y].Equals(frameColor))
                {
                    return x;
                }
            }

            // If the whole middle row matches the frame colour, 0 is returned and nothing is
            // cropped.
            return 0;
        }

        public void Dispose()
        {
            img.Dispose();
        }
    }
}
