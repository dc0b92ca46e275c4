/*
 * Finds a font face's weight and italic flag by reading the OpenType header, then scanning the
 * table directory for the OS/2 record and reading two fields from that table. For a collection, it
 * follows the first face's offset and reads that face's header in place of the collection header,
 * so the stream must allow seeking.
 */
using System;
using System.IO;

namespace Lornetec.HttpListener.CompareTool.Services;

public static partial class OpenTypeFaceStyle
{
    /// <summary>
    /// Weight and italic flag from the face's OS/2 table (usWeightClass, fsSelection bit 0); a face
    /// without a readable OS/2 table counts as regular (400, upright). A collection is read through
    /// its first face.
    /// </summary>
    private static (int Weight, bool Italic) Parse(Stream stream)
    {
        Span<byte> header = stackalloc byte[12];
        if (!FillSpan(stream, header))
        {
            return (Weight: 400, Italic: false);
        }

        long fontStart = 0;
        // A collection header holds its tag, version and face count in these 12 bytes, so the
        // first face's offset is the next four bytes.
        if (ReadUInt32BE(header, 0) == 0x74746366) // "ttcf"
        {
            Span<byte> firstOffset = stackalloc byte[4];
            if (!FillSpan(stream, firstOffset))
            {
                return (Weight: 400, Italic: false);
            }
            fontStart = ReadUInt32BE(firstOffset, 0);
            stream.Seek(fontStart, SeekOrigin.Begin);
            if (!FillSpan(stream, header))
            {
                return (Weight: 400, Italic: false);
            }
        }

        // The table count is at byte 4 of the face header, and 16-byte table records follow it.
        // Each record holds its table's offset at byte 8, counted from the start of the file.
        int numTables = ReadUInt16BE(header, 4);
        Span<byte> record = stackalloc byte[16];
        for (int i = 0; i < numTables; i++)
        {
            if (!FillSpan(stream, record))
            {
                break;
            }
            if (ReadUInt32BE(record, 0) != 0x4F532F32) // "OS/2"
            {
                continue;
            }

            stream.Seek(ReadUInt32BE(record, 8), SeekOrigin.Begin);
            Span<byte> os2 = stackalloc byte[64];
            if (!FillSpan(stream, os2))
            {
                break;
            }
            // The weight is at byte 4 of the OS/2 table and the selection flags at byte 62. If the
            // 64 bytes could not be read, the loop has already stopped with the regular default.
            int weight = ReadUInt16BE(os2, 4);
            bool italic = (ReadUInt16BE(os2, 62) & 0x1) != 0;
            return (Weight: weight, Italic: italic);
        }
        return (Weight: 400, Italic: false);
    }
}
