using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Lornetec.PDF.Qpdf;

/// <summary>
///     Per-filter encode/decode for raw PDF stream data (Flate, ASCII85,
///     ASCIIHex, RunLength, LZW).
/// </summary>
/// <remarks>
///     <para>
///         Scope is five filters. Predictor decoding and the DCT / CCITT /
///         JBIG2 / JPX image filters are not here; <see cref="IsSupported" />
///         reports them as unsupported, and <see cref="Decode" /> and
///         <see cref="Encode" /> throw on them rather than yielding wrong bytes.
///     </para>
///     <para>
///         Operates on <c>byte[]</c>: literal bytes are valid PDF strings.
///     </para>
/// </remarks>
public static class PdfFilters
{
    private static readonly Dictionary<string, Func<byte[], byte[]>> Proto =
        new()
        {
            ["/FlateDecode"] = InflateZlib,
            ["/ASCII85Decode"] = DecodeAscii85,
            ["/ASCIIHexDecode"] = DecodeAsciiHex,
            ["/RunLengthDecode"] = DecodeRunLength,
            ["/LZWDecode"] = DecodeLzw
        };

    private static readonly Dictionary<string, Func<byte[], byte[]>> Encoders =
        new()
        {
            ["/FlateDecode"] = DeflateZlib,
            ["/ASCII85Decode"] = EncodeAscii85,
            ["/ASCIIHexDecode"] = EncodeAsciiHex,
            ["/RunLengthDecode"] = EncodeRunLength,
            ["/LZWDecode"] = EncodeLzw
        };

    /// <summary>
    ///     True when <paramref name="filter" /> is one this floor can decode or
    ///     encode. Anything else (the image filters chief among them) must be
    ///     refused up front, loudly, rather than round-tripped into wrong bytes.
    /// </summary>
    public static bool IsSupported(string filter) =>
        Proto.ContainsKey(filter);

    /// <summary>
    ///     Decodes <paramref name="data" /> through a stream's filter chain, in
    ///     declared order. <paramref name="filters" /> holds the slash-bearing
    ///     filter names. Throws <see cref="NotSupportedException" /> on an
    ///     unsupported filter rather than yielding garbage.
    /// </summary>
    public static byte[] Decode(byte[] data, IReadOnlyList<string> filters)
    {
        // An empty chain returns the same array instance, not a copy.
        var current = data;
        foreach (var filter in filters)
        {
            // The whole chain is checked lazily. Filters before an unsupported one have already
            // run when the exception is thrown.
            if (!Proto.TryGetValue(filter, out var decode))
                throw new NotSupportedException("Unsupported filter: " + filter);

            current = decode(current);
        }

        return current;
    }

    /// <summary>
    ///     Encodes <paramref name="data" /> through a filter chain, in reverse
    ///     declared order: the last filter applied is the first in the chain, so
    ///     it is encoded first, inverting <see cref="Decode" /> exactly.
    /// </summary>
    public static byte[] Encode(byte[] data, IReadOnlyList<string> filters)
    {
        var current = data;
        // Reverse order: for the chain [A85, Flate], data is deflated first and then
        // ASCII85-encoded, so Decode undoes it.
        for (var i = filters.Count - 1; i >= 0; i--)
        {
            var filter = filters[i];
            if (!Encoders.TryGetValue(filter, out var encode))
                throw new NotSupportedException("Unsupported filter: " + filter);

            current = encode(current);
        }

        return current;
    }

    /// <summary>
    /// Throws InvalidDataException when fewer than the two zlib header bytes are present. A
    /// two-byte input inflates the empty remainder.
    /// </summary>
    private static byte[] InflateZlib(byte[] compressed)
    {
        if (compressed.Length < 2)
            throw new InvalidDataException("Flate stream too short for zlib header");

        // Offset 2 skips the two-byte zlib header, because DeflateStream reads only raw deflate
        // data. The Adler-32 trailer is never read, since inflation stops at the final deflate
        // block.
        using var input = new MemoryStream(compressed, 2, compressed.Length - 2, false);
        using var deflate = new DeflateStream(input, CompressionMode.Decompress);
        using var output = new MemoryStream();
        deflate.CopyTo(output);
        return output.ToArray();
    }

    /// <summary>
    ///     Raw deflate data is wrapped in a zlib container: two header bytes
    ///     (0x78 0x9C) and a four-byte big-endian Adler-32 trailer appended
    ///     after the deflate stream. The header is what
    ///     <see cref="InflateZlib" /> skips on decode.
    /// </summary>
    private static byte[] DeflateZlib(byte[] data)
    {
        using var output = new MemoryStream();
        output.WriteByte(0x78);
        output.WriteByte(0x9C);
        // leaveOpen is true so the MemoryStream outlives the DeflateStream. The using block must
        // close before the trailer is written, because disposal flushes the final deflate block.
        using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
            deflate.Write(data, 0, data.Length);

        // The checksum covers the uncompressed input, not the deflated bytes.
        var sum = Adler32(data);
        // Big-endian: the s2 half goes first. For the single byte 'a' (97) the trailer is 00 62 00
        // 62.
        output.WriteByte((byte)(sum >> 24 & 0xFF));
        output.WriteByte((byte)(sum >> 16 & 0xFF));
        output.WriteByte((byte)(sum >> 8 & 0xFF));
        output.WriteByte((byte)(sum & 0xFF));

        return output.ToArray();
    }

    /// <summary>
    /// Adler-32 over data. s1 starts at 1 and s2 at 0, both reduced modulo 65521, the largest prime
    /// below 65536. Empty input gives 1.
    /// </summary>
    private static uint Adler32(byte[] data)
    {
        uint s1 = 1, s2 = 0;
        foreach (var b in data)
        {
            s1 = (s1 + b) % 65521;
            s2 = (s2 + s1) % 65521;
        }

        // s2 fills the high 16 bits and s1 the low 16, so "a" gives 0x00620062.
        return s2 << 16 | s1;
    }

    private static byte[] DecodeAscii85(byte[] data)
    {
        using var output = new MemoryStream();
        uint tuple = 0;
        var count = 0;
        for (var i = 0; i < data.Length; i++)
        {
            var b = data[i];
            // '~' opens the EOD '~>'. Anything after it is ignored.
            if (b == '~') break;

            if (IsWhitespace(b))
                continue;

            // 'z' is only meaningful between tuples. Inside a tuple it falls through to the range
            // check and throws.
            if (b == 'z' && count == 0)
            {
                output.WriteByte(0);
                output.WriteByte(0);
                output.WriteByte(0);
                output.WriteByte(0);
                continue;
            }

            if (b is < (byte)'!' or > (byte)'u')
                throw new InvalidDataException($"Invalid ASCII85 character: 0x{b:X2}");

            // Each digit is its character minus '!' (33), so 0..84.
            tuple = tuple * 85 + (uint)(b - (byte)'!');
            count++;
            if (count != 5) continue;

            output.WriteByte((byte)(tuple >> 24 & 0xFF));
            output.WriteByte((byte)(tuple >> 16 & 0xFF));
            output.WriteByte((byte)(tuple >> 8 & 0xFF));
            output.WriteByte((byte)(tuple & 0xFF));
            tuple = 0;
            count = 0;
        }

        if (count <= 0)
            return output.ToArray();

        // A final partial tuple of n residual characters decodes to n-1 bytes:
        // pad the rest of the tuple with the highest digit ('u' = 84) and emit
        // only as many bytes of the expansion as were supplied.
        for (var i = count; i < 5; i++)
            tuple = tuple * 85 + 84;

        // 24 - i * 8 binds before >>, and & binds last. Two residual characters yield one byte,
        // and four yield three.
        for (var i = 0; i < count - 1; i++)
            output.WriteByte((byte)(tuple >> 24 - i * 8 & 0xFF));

        return output.ToArray();
    }

    /// <summary>
    ///     Each complete four-byte group of input becomes a five-digit tuple in
    ///     '!'..'u' (the four-byte all-zero group becomes 'z'), except that a
    ///     final partial group of n bytes becomes n+1 digits: the four bytes
    ///     are right-padded with zeros, then only the first n+1 digits are
    ///     emitted, so <see cref="DecodeAscii85" /> recovers the tail exactly.
    ///     The stream is closed with the conventional EOD '~&gt;'.
    /// </summary>
    private static byte[] EncodeAscii85(byte[] data)
    {
        using var output = new MemoryStream();
        int pos;
        for (pos = 0; pos + 4 <= data.Length; pos += 4)
        {
            var tuple = (uint)data[pos] << 24 | (uint)data[pos + 1] << 16
                        | (uint)data[pos + 2] << 8 | data[pos + 3];
            // An all-zero group shortens to 'z'. A residual tail is never abbreviated this way.
            if (tuple == 0)
                output.WriteByte((byte)'z');
            else
                WriteAscii85Tuple(output, tuple, 5);
        }

        var residual = data.Length - pos;
        if (residual > 0)
        {
            uint tuple = 0;
            for (var i = 0; i < 4; i++)
                tuple = tuple << 8 | (i < residual ? data[pos + i] : (byte)0);
            // For example, one tail byte 0x41 is padded to 0x41000000, and only its first two
            // digits are written.
            WriteAscii85Tuple(output, tuple, residual + 1);
        }

        output.WriteByte((byte)'~');
        output.WriteByte((byte)'>');
        return output.ToArray();
    }

    /// <summary>
    ///     Writes the <paramref name="length" /> most-significant digits of the
    ///     five-digit base-85 expansion of <paramref name="tuple" />, least
    ///     significant first into the buffer, then out most-significant first.
    /// </summary>
    private static void WriteAscii85Tuple(MemoryStream output, uint tuple, int length)
    {
        Span<byte> digits = stackalloc byte[5];
        for (var i = 4; i >= 0; i--)
        {
            // 33 is '!'. The digits are filled from the least significant end so that index 0 is
            // the most significant.
            digits[i] = (byte)(33 + tuple % 85);
            tuple /= 85;
        }

        for (var i = 0; i < length; i++)
            output.WriteByte(digits[i]);
    }

    private static byte[] DecodeAsciiHex(byte[] data)
    {
        using var output = new MemoryStream();
        var high = -1;
        foreach (var b in data)
        {
            // '>' is EOD. Bytes after it are never examined.
            if (b == '>') break;

            var digit = HexValue(b);
            if (digit < 0)
            {
                if (!IsWhitespace(b))
                    throw new InvalidDataException($"Invalid ASCIIHex character: 0x{b:X2}");
                continue;
            }

            if (high < 0)
                high = digit;
            else
            {
                output.WriteByte((byte)(high << 4 | digit));
                high = -1;
            }
        }

        // An odd number of hex digits implies an ending zero digit.
        if (high >= 0)
            output.WriteByte((byte)(high << 4));

        return output.ToArray();
    }

    /// <summary>
    ///     Every byte becomes two uppercase hex digits, terminated by the
    ///     conventional EOD '&gt;'. Always valid two-digit pairs, so this never
    ///     leans on the odd-digit zero-fill decode accepts.
    /// </summary>
    private static byte[] EncodeAsciiHex(byte[] data)
    {
        // Two digits per byte plus the trailing '>'. Empty input gives just ">".
        var output = new byte[data.Length * 2 + 1];
        for (var i = 0; i < data.Length; i++)
        {
            output[2 * i] = (byte)"0123456789ABCDEF"[data[i] >> 4 & 0x0F];
            output[2 * i + 1] = (byte)"0123456789ABCDEF"[data[i] & 0x0F];
        }

        output[^1] = (byte)'>';
        return output;
    }

    private static byte[] DecodeRunLength(byte[] data)
    {
        using var output = new MemoryStream();
        var index = 0;
        while (index < data.Length)
        {
            // Length byte 0..127 copies length+1 literal bytes, 128 is EOD, and 129..255 repeats
            // the next byte 257-length times, from 128 down to 2.
            var length = data[index++];
            switch (length)
            {
                case 128: // EOD
                    return output.ToArray();
                case < 128:
                    {
                        var count = length + 1;
                        if (index + count > data.Length)
                            throw new InvalidDataException("Truncated RunLength literal run");
                        output.Write(data, index, count);
                        index += count;
                        break;
                    }
                default:
                    {
                        var count = 257 - length;
                        if (index >= data.Length)
                            throw new InvalidDataException("Truncated RunLength replicate run");
                        var value = data[index++];
                        for (var i = 0; i < count; i++)
                            output.WriteByte(value);
                        break;
                    }
            }
        }

        // Missing EOD is tolerated: whatever was decoded is returned.
        return output.ToArray();
    }

    /// <summary>
    ///     PackBits: a run of <c>2 &lt;= run &lt;= 128</c> equal bytes becomes
    ///     the length byte <c>257 - run</c> followed by the byte, so a run of
    ///     128 encodes as <c>129</c> ("repeat 128") and a run of two as
    ///     <c>255</c> ("repeat 2"); every other byte rides in a literal run of
    ///     up to 128, one length byte <c>(count - 1)</c> then the bytes. A lone
    ///     byte is literal, never a nominal repeat-1. The 128 length byte is
    ///     EOD both ways.
    /// </summary>
    private static byte[] EncodeRunLength(byte[] data)
    {
        using var output = new MemoryStream();
        var position = 0;
        while (position < data.Length)
        {
            // A run of identical bytes, capped at 128 for the repeat form.
            var runEnd = position + 1;
            // The cap keeps 257 - run within 129..255, never 128, which would mean EOD.
            while (runEnd < data.Length && runEnd - position < 128 && data[runEnd] == data[position])
                runEnd++;

            var run = runEnd - position;
            if (run >= 2)
            {
                output.WriteByte((byte)(257 - run));
                output.WriteByte(data[position]);
                position = runEnd;
                continue;
            }

            // Literal run: extend until two equal bytes lie ahead or the
            // 128-byte cap is reached.
            var literalEnd = position + 1;
            while (literalEnd < data.Length && literalEnd - position < 128)
            {
                var ahead = literalEnd + 1;
                // The literal stops before a pair of equal bytes so that the pair can start a
                // repeat run. A lone byte at the end stays literal.
                if (ahead < data.Length && data[literalEnd] == data[ahead])
                    break;

                literalEnd = ahead;
            }

            var count = literalEnd - position;
            // count is 1..128, so the length byte is 0..127.
            output.WriteByte((byte)(count - 1));
            output.Write(data, position, count);
            position = literalEnd;
        }

        // EOD is always written, even for empty input, which encodes to the single byte 128.
        output.WriteByte(128);
        return output.ToArray();
    }

    private static byte[] DecodeLzw(byte[] data)
    {
        using var output = new MemoryStream();
        var dict = new List<byte[]>(4096);
        ResetLzwDict(dict);

        var codeLen = 9;
        byte[]? prev = null;

        // MSB-first bit reader.
        var bitBuffer = 0;
        var bitCount = 0;
        var pos = 0;

        for (;;)
        {
            // Bytes are pulled in only on demand. If the input ends on a code boundary without
            // EOD, what was decoded so far is returned.
            while (bitCount < codeLen)
            {
                if (pos >= data.Length)
                {
                    if (bitCount == 0)
                        return output.ToArray();

                    throw new InvalidDataException($"Truncated LZW stream: {bitCount} residual bit(s), expected {codeLen}-bit code or EOD");
                }

                bitBuffer = bitBuffer << 8 | data[pos++];
                bitCount += 8;
            }

            // Takes the codeLen bits just below the unread count. Older bits stay above them in
            // bitBuffer and are masked off here.
            var code = bitBuffer >> bitCount - codeLen & ((1 << codeLen) - 1);
            bitCount -= codeLen;

            if (code == 257)
                break;

            if (code == 256)
            {
                ResetLzwDict(dict);
                codeLen = 9;
                prev = null;
                continue;
            }

            byte[] value;
            // A code equal to dict.Count is the string the encoder has not yet sent as an entry.
            // It is only legal when a previous string exists.
            if (code < dict.Count)
                value = dict[code];
            else if (code == dict.Count && prev is not null)
            {
                // The C(w)+C(w)[0] pattern for codes not yet in the dictionary.
                value = new byte[prev.Length + 1];
                Buffer.BlockCopy(prev, 0, value, 0, prev.Length);
                value[prev.Length] = prev[0];
            }
            else
                throw new InvalidDataException(
                    $"LZW code {code} out of dictionary range (dict size {dict.Count})");

            output.Write(value, 0, value.Length);

            // Dictionary growth: the new entry is prev + first byte of the
            // current value, and the code widens once dict.Count reaches
            // (1 << codeLen) - 1, capped at 12 bits (4096 dictionary entries).
            if (prev is not null && dict.Count < 4096)
            {
                var entry = new byte[prev.Length + 1];
                Buffer.BlockCopy(prev, 0, entry, 0, prev.Length);
                entry[prev.Length] = value[0];
                dict.Add(entry);

                // With 9-bit codes the width becomes 10 once the dictionary holds 511 entries. The
                // encoder's test has no -1 because of the one-entry lag.
                if (dict.Count == (1 << codeLen) - 1 && codeLen < 12)
                    codeLen++;
            }

            prev = value;
        }

        return output.ToArray();
    }

    /// <summary>
    ///     PDF LZW compression (MSB-first dictionary coding, the inverse of
    ///     <see cref="DecodeLzw" />). Each emitted code is followed by one new
    ///     dictionary entry, mirroring the decoder's growth rule, so encode and
    ///     decode agree bit-for-bit. Codes start at 9 bits and widen when the
    ///     next code reaches (1 &lt;&lt; codeLen), capped at 12 bits;
    ///     when the dictionary is full, a CLEAR-TABLE code (256) resets the
    ///     dictionary and encoding continues. The stream is closed with the EOD
    ///     code (257) and a final zero-padded byte.
    /// </summary>
    private static byte[] EncodeLzw(byte[] data)
    {
        // BitWriter is a struct, so every helper takes it by ref. A by-value copy would lose the
        // written state.
        var state = default(BitWriter);
        state.Output = new MemoryStream();

        // A fresh dictionary is every single byte 0..255 mapped to its own
        // value. The same dictionary is reset to identical state whenever the
        // encoder emits a CLEAR code, so the decoder's independent reset
        // produces identical strings on the other side.
        var dict = new Dictionary<StreamRange, int>();
        RebuildLzwEncoderDictionary(dict);

        state.CodeLen = 9;
        state.BitBuffer = 0;
        state.BitCount = 0;
        var nextCode = 258;
        // The clear code goes out at 9 bits, which is the decoder's starting width.
        EmitLzwCode(256, ref state); // start with a clear-table code

        // Empty input still yields a valid stream: a clear code and EOD, packed into three bytes.
        if (data.Length == 0)
        {
            EmitLzwCode(257, ref state);
            FlushLzwBits(ref state);
            return state.Output.ToArray();
        }

        int prev = data[0];
        var prevStart = 0;
        var prevLen = 1;

        for (var i = 1; i < data.Length; i++)
        {
            var symbol = data[i];
            // A single-byte w is its own code, so the dictionary lookup is skipped.
            var currentCode = prevLen == 1
                ? prev
                : FindLzwEntry(dict, data, prevStart, prevLen);

            if (currentCode < 0)
                throw new InvalidOperationException(
                    "LZW encoder lost track of w: dictionary state diverged from input");

            // If w plus the next byte is already known, w simply grows. This holds because w
            // always ends at i-1 in the input.
            if (FindLzwEntry(dict, data, prevStart, prevLen, symbol) >= 0)
            {
                prevLen++;
                continue;
            }

            EmitLzwCode(currentCode, ref state);

            // At 4096 entries the table is full, so a clear code resets both sides. The reset is
            // emitted at the old width, which the decoder is still reading.
            if (nextCode < 4096)
            {
                AddLzwEntry(dict, data, prevStart, prevLen + 1, nextCode);
                nextCode++;

                // The decoder's rule, inverted: the next symbol is emitted at
                // the width the decoder has by then adopted.
                if (nextCode == (1 << state.CodeLen) && state.CodeLen < 12)
                    state.CodeLen++;
            }
            else
            {
                EmitLzwCode(256, ref state);
                RebuildLzwEncoderDictionary(dict);
                state.CodeLen = 9;
                nextCode = 258;
            }

            prevStart = i;
            prevLen = 1;
            prev = symbol;
        }

        var finalCode = prevLen == 1
            ? prev
            : FindLzwEntry(dict, data, prevStart, prevLen);

        if (finalCode < 0)
            throw new InvalidOperationException(
                "LZW encoder lost track of w: dictionary state diverged from input");

        EmitLzwCode(finalCode, ref state);

        // The decoder adds an entry on reading the final code, so its width
        // may change before it reads EOD; mirror that here.
        if (nextCode < 4096)
        {
            nextCode++;
            if (nextCode == (1 << state.CodeLen) && state.CodeLen < 12)
                state.CodeLen++;
        }

        EmitLzwCode(257, ref state);
        FlushLzwBits(ref state);
        return state.Output.ToArray();
    }

    /// <summary>
    ///     Looks up the current string <c>w</c>, addressed by its position and
    ///     length in the input buffer, returning its dictionary code or -1 when
    ///     it is not yet present. Keyed by a range over the input, not a copy.
    /// </summary>
    private static int FindLzwEntry(Dictionary<StreamRange, int> dict, byte[] data, int start, int length)
    {
        // No copy is made: the key views the input directly and is used only for the lookup.
        return dict.TryGetValue(new StreamRange(data, start, length), out var code) ? code : -1;
    }

    /// <summary>
    ///     Looks up the string <c>w + symbol</c>, built as a concatenated copy,
    ///     returning its dictionary code or -1 when it is not yet present.
    /// </summary>
    private static int FindLzwEntry(Dictionary<StreamRange, int> dict, byte[] data, int start, int length, byte symbol)
    {
        var appended = new byte[length + 1];
        Buffer.BlockCopy(data, start, appended, 0, length);
        appended[length] = symbol;
        return dict.TryGetValue(new StreamRange(appended, 0, appended.Length), out var code) ? code : -1;
    }

    /// <summary>
    ///     Inserts one new dictionary string, materialised as its own key.
    /// </summary>
    private static void AddLzwEntry(Dictionary<StreamRange, int> dict, byte[] data, int start, int length, int code)
    {
        var key = new byte[length];
        Buffer.BlockCopy(data, start, key, 0, length);
        // The key owns a fresh copy, so the entry stays valid regardless of what later lookups
        // wrap.
        dict[new StreamRange(key, 0, length)] = code;
    }

    private static void ResetLzwDict(List<byte[]> dict)
    {
        dict.Clear();
        for (var i = 0; i < 256; i++)
            dict.Add(new[] { (byte)i });

        // Codes 256 (clear table) and 257 (EOD) hold slots but no bytes.
        dict.Add(Array.Empty<byte>());
        dict.Add(Array.Empty<byte>());
    }

    private static void RebuildLzwEncoderDictionary(Dictionary<StreamRange, int> dict)
    {
        dict.Clear();
        for (var i = 0; i < 256; i++)
        {
            // Each single byte gets its own buffer, and the range covers all of it.
            var buffer = new[] { (byte)i };
            // Single-byte codes equal their byte value, 0..255, which matches the decoder's first
            // 256 slots.
            dict[new StreamRange(buffer, 0, 1)] = i;
        }
    }

    /// <summary>
    /// The PDF whitespace set: NUL, tab, LF, FF, CR and space.
    /// </summary>
    private static bool IsWhitespace(byte b) =>
        b is 0 or 9 or 10 or 12 or 13 or 32;

    /// <summary>
    /// Returns 0..15 for either case of hex digit, otherwise -1.
    /// </summary>
    private static int HexValue(byte b)
    {
        if (b is >= (byte)'0' and <= (byte)'9')
            return b - '0';

        if (b is >= (byte)'A' and <= (byte)'F')
            return b - 'A' + 10;

        if (b is >= (byte)'a' and <= (byte)'f')
            return b - 'a' + 10;

        return -1;
    }

    /// <summary>
    ///     Writes <paramref name="code" /> at the current code width, MSB first,
    ///     emitting every completed byte.
    /// </summary>
    private static void EmitLzwCode(int code, ref BitWriter state)
    {
        // Masking keeps a code from spilling into bits that have already been emitted.
        code &= (1 << state.CodeLen) - 1;
        state.BitBuffer = state.BitBuffer << state.CodeLen | code;
        state.BitCount += state.CodeLen;
        while (state.BitCount >= 8)
        {
            state.BitCount -= 8;
            state.Output.WriteByte((byte)(state.BitBuffer >> state.BitCount & 0xFF));
        }

        // Only the fewer than 8 pending bits are kept, so the int buffer never overflows.
        state.BitBuffer &= (1 << state.BitCount) - 1;
    }

    /// <summary>
    ///     Writes any residual bits as a final byte, padded with zeros.
    /// </summary>
    private static void FlushLzwBits(ref BitWriter state)
    {
        if (state.BitCount > 0)
        {
            // The pending bits are moved to the top of the byte, and the low bits are zero.
            state.Output.WriteByte((byte)(state.BitBuffer << 8 - state.BitCount & 0xFF));
            state.BitCount = 0;
        }
    }

    /// <summary>
    ///     The LZW encoder's bit-packing state: the current code width, the
    ///     pending bits and their count, and the output they are written to.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct BitWriter
    {
        public int CodeLen;
        public int BitBuffer;
        public int BitCount;
        public MemoryStream Output;
    }

    /// <summary>
    ///     A read-only view of a contiguous run of bytes in another buffer,
    ///     usable as a dictionary key. It compares and hashes the bytes where
    ///     they already live; nothing mutates a key once inserted.
    /// </summary>
    private readonly struct StreamRange : IEquatable<StreamRange>
    {
        private readonly byte[] _buffer;
        private readonly int _start;
        private readonly int _length;
        private readonly int _hash;

        public StreamRange(byte[] buffer, int start, int length)
        {
            _buffer = buffer;
            _start = start;
            _length = length;

            // The hash is computed once, at construction, and wraps silently on overflow. Keys
            // must therefore not change after insertion.
            var hash = 17;
            for (var i = 0; i < length; i++)
                hash = hash * 31 + buffer[start + i];

            _hash = hash;
        }

        public bool Equals(StreamRange other)
        {
            // Equal lengths are required first, so ranges over different buffers compare byte by
            // byte.
            if (_length != other._length)
                return false;

            for (var i = 0; i < _length; i++)
            {
                if (_buffer[_start + i] != other._buffer[other._start + i])
                    return false;
            }

            return true;
        }

        public override bool Equals(object? obj) => obj is StreamRange other && Equals(other);

        public override int GetHashCode() => _hash;
    }
}
