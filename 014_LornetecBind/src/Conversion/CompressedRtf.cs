/// Lempel-Ziv decompression for compressed RTF (MS-OXRTFCP).
namespace Lornetec.Bind.Conversion;

using System.Buffers.Binary;
using System.Text;

public static class CompressedRtf
{
    /// The dictionary's fixed start-up content, from [MS-OXRTFCP].
    static readonly byte[] Initial = Encoding.ASCII.GetBytes(
        "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript \\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\r\n\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx");

    /// <summary>
    /// Reads the 16-byte header, then returns either the stored bytes or the Lempel-Ziv output,
    /// never more than rawSize bytes.
    /// </summary>
    public static byte[] Decompress(byte[] stream)
    {
        if (stream.Length < 16) throw new InvalidDataException("compressed RTF shorter than its header");
        long compressedSize = BinaryPrimitives.ReadUInt32LittleEndian(stream);
        long rawSize = BinaryPrimitives.ReadUInt32LittleEndian(stream.AsSpan(4));
        uint compType = BinaryPrimitives.ReadUInt32LittleEndian(stream.AsSpan(8));

        // The compressed size counts the bytes after its own 4-byte field, so data ends at 4 +
        // compressedSize; at least 12 keeps the rest of the header inside that end.
        if (compressedSize < 12 || 4 + compressedSize > stream.Length)
            throw new InvalidDataException($"compressed RTF size {compressedSize} doesn't fit its {stream.Length} bytes");
        var end = (int)(4 + compressedSize);

        if (compType == 0x414C454D) // "MELA": the payload is uncompressed and follows its 16-byte header
        {
            if (16 + rawSize > end) throw new InvalidDataException($"stored RTF size {rawSize} doesn't fit its {end} bytes");
            return stream[16..(int)(16 + rawSize)];
        }
        if (compType != 0x75465A4C) throw new InvalidDataException($"compressed RTF type {compType:X8}");

        var dictionary = new byte[4096];
        Initial.CopyTo(dictionary, 0);
        var writePosition = Initial.Length;
        // The capacity is capped for a tiny stream that claims a huge rawSize: 100 input bytes
        // reserve at most 800.
        var result = new List<byte>((int)Math.Min(rawSize, 8L * stream.Length)); // a flag byte yields at most 8 bytes

        // Each output byte also goes into the 4096-byte ring dictionary, wrapping from 4095 back
        // to 0, so later references can copy it.
        void Emit(byte b)
        {
            result.Add(b);
            dictionary[writePosition] = b;
            writePosition = (writePosition + 1) % 4096;
        }

        var pos = 16;
        while (pos < end && result.Count < rawSize)
        {
            var flags = stream[pos++];
            for (var bit = 0; bit < 8 && pos < end && result.Count < rawSize; bit++)
            {
                // Flag bits are read from the lowest bit up; a clear bit means one literal byte.
                if ((flags & (1 << bit)) == 0)
                {
                    Emit(stream[pos++]);
                    continue;
                }
                if (pos + 1 >= end) throw new InvalidDataException("compressed RTF reference cut short");
                // The two bytes are big-endian: the high 12 bits are the dictionary offset and the
                // low 4 bits are the length minus 2. For example, 0x0123 gives offset 18 and
                // length 5.
                var reference = (stream[pos] << 8) | stream[pos + 1];
                pos += 2;
                var offset = reference >> 4;
                // A back-reference pointing at the current write position is the format's end marker.
                if (offset == writePosition) return result.ToArray();
                var length = (reference & 0xF) + 2;
                // Copying one byte at a time through Emit lets a reference overlap the bytes it is
                // writing, which repeats a run.
                for (var i = 0; i < length && result.Count < rawSize; i++)
                    Emit(dictionary[(offset + i) % 4096]);
            }
        }
        // Input that ends without the end marker returns whatever was produced, which may be
        // shorter than rawSize.
        return result.ToArray();
    }
}
