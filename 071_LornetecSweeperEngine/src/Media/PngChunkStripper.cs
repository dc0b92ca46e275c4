using System;
using System.Collections.Generic;
using System.IO;

namespace Lornetec.Sweeper.Engine.Media
{
    // Rebuilds a PNG without its metadata/ancillary chunks (EXIF, XMP, tEXt/zTXt/iTXt, etc), keeping only the
    // chunks required to decode the image losslessly. Chunk CRCs are preserved unchanged since we copy the
    // whole original chunk (length + type + data + CRC) verbatim for each kept chunk.
    internal static class PngChunkStripper
    {
        private static readonly byte[] Signature = [ 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A ];

        // Chunks a decoder needs to produce the same pixels as the original.
        private static readonly HashSet<string> KeepChunkTypes = new(StringComparer.Ordinal)
        {
            "IHDR", // critical: dimensions/depth/color type, must come first
            "PLTE", // critical: palette for indexed color
            "IDAT", // critical: image data (can be split across multiple chunks)
            "IEND", // critical: end of stream
            "tRNS", // transparency for paletted / gray / rgb images
            "gAMA", // gamma correction
            "cHRM", // chromaticity
            "sBIT", // significant bits
            "sRGB", // sRGB rendering intent
            "iCCP", // color profile
            "pHYs", // physical pixel dimensions (DPI)
            "sPLT"  // suggested palette for the viewer
        };

        /// <summary>
        /// Attempts to strip all non-rendering ancillary chunks from <paramref name="input"/>.
        /// Returns <c>false</c> (and leaves <paramref name="output"/> empty) if the bytes are not a well-formed PNG.
        /// </summary>
        public static bool TryStrip(byte[] input, out byte[] output)
        {
            output = Array.Empty<byte>();

            // Needs the signature plus one minimal chunk of 12 bytes (length, type, CRC, no data),
            // so input under 20 bytes is rejected.
            if (input.Length < Signature.Length + 12)
                return false;

            for (int i = 0; i < Signature.Length; i++)
            {
                if (input[i] != Signature[i])
                    return false;
            }

            // Input length is an upper bound, since the output only ever drops chunks.
            using var stream = new MemoryStream(input.Length);
            stream.Write(input, 0, Signature.Length);

            int pos = Signature.Length;
            // A tail shorter than 12 bytes cannot hold a chunk and is not copied.
            while (pos + 12 <= input.Length)
            {
                uint dataLen = ReadBE32(input, pos);
                // Values above int.MaxValue would go negative in the cast below, and the long sum
                // keeps the bounds check from overflowing.
                if (dataLen > int.MaxValue || pos + 12 + (long)dataLen > input.Length)
                    return false; // malformed chunk, don't guess

                int typeOffset = pos + 4;
                string type = System.Text.Encoding.ASCII.GetString(input, typeOffset, 4);
                // At pos 8 with dataLen 13, chunkTotal is 25 and the next chunk starts at 33.
                int chunkTotal = 4 + 4 + (int)dataLen + 4; // length + type + data + crc

                // Type match is ordinal and case-sensitive, and the CRC is copied without being
                // checked.
                if (KeepChunkTypes.Contains(type))
                    stream.Write(input, pos, chunkTotal);

                pos += chunkTotal;

                // Any bytes after IEND are left out of the output.
                if (type == "IEND")
                    break; // IEND is terminal
            }

            output = stream.ToArray();
            return true;
        }

        private static uint ReadBE32(byte[] a, int offset) =>
            (uint) a[offset] << 24 | (uint) a[offset + 1] << 16 | (uint) a[offset + 2] << 8 | a[offset + 3];
    }
}
