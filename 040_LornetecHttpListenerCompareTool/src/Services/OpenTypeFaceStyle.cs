/*
 * Reads a font file's weight and italic flag by passing its stream to Parse; any exception,
 * including a missing file, yields weight 400 and not italic.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace Lornetec.HttpListener.CompareTool.Services;

// https://learn.microsoft.com/en-gb/typography/opentype/spec/otff
public static partial class OpenTypeFaceStyle
{
    public static (int Weight, bool Italic) Read(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            return Parse(stream);
        }
        catch (Exception)
        {
            return (Weight: 400, Italic: false);
        }
    }

    /// <summary>
    /// True only if the whole buffer was filled; a short stream gives false rather than an
    /// exception.
    /// </summary>
    private static bool FillSpan(Stream stream, Span<byte> buffer)
        => stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false) == buffer.Length;

    private static ushort ReadUInt16BE(ReadOnlySpan<byte> data, int offset) => BinaryPrimitives.ReadUInt16BigEndian(data[offset..]);

    private static uint ReadUInt32BE(ReadOnlySpan<byte> data, int offset) => BinaryPrimitives.ReadUInt32BigEndian(data[offset..]);
}
