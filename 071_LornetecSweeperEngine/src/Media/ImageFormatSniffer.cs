using Lornetec.Utilities.NetStandard.Files;
using System;

namespace Lornetec.Sweeper.Engine.Media
{
    // Sniffs the container type of image bytes by magic number, not by extension.
    internal static class ImageFormatSniffer
    {
        // Longest signature we compare against (the 8-byte PNG magic).
        public const int HeaderLength = 8;

        private static readonly byte[] PngMagic = [ 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A ];
        /// <summary>
        /// JPEG needs only three bytes, so a 3-byte header is already enough to detect Jpg.
        /// </summary>
        private static readonly byte[] JpegMagic = [ 0xFF, 0xD8, 0xFF ];

        /// <summary>
        /// Detects the image format of <paramref name="header"/> from its magic bytes.
        /// Returns <see cref="FileExtension.Unknown"/> if the bytes are not a recognized image format.
        /// </summary>
        public static FileExtension Detect(ReadOnlySpan<byte> header)
        {
            // The two signatures differ at the first byte, so the order of checks does not change
            // the result.
            if (StartsWith(header, PngMagic))
                return FileExtension.Png;

            if (StartsWith(header, JpegMagic))
                return FileExtension.Jpg;

            return FileExtension.Unknown;
        }

        private static bool StartsWith(ReadOnlySpan<byte> bytes, byte[] magic)
        {
            // A header shorter than the signature never matches, and an empty span yields Unknown.
            if (bytes.Length < magic.Length)
                return false;
            for (int i = 0; i < magic.Length; i++)
            {
                if (bytes[i] != magic[i])
                    return false;
            }
            return true;
        }
    }
}
