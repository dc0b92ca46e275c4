using System.Buffers.Binary;
using System.Text;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

internal sealed partial class LocalizedFamilyIndex
{
    // The family names a face records in its 'name' table (name IDs 1 and 16) in every language
    // it carries: Unicode- and Windows-platform records are UTF-16BE; Macintosh Roman records are
    // read as Latin-1. A face without a readable table yields nothing.
    private static IEnumerable<string> LocalizedFamilyAliases(SKTypeface face)
    {
        byte[]? table = face.GetTableData(NameTableTag);
        if (table is null || table.Length < 6)
        {
            return [];
        }

        var span = table.AsSpan();
        int count = BinaryPrimitives.ReadUInt16BigEndian(span[2..]);
        int storage = BinaryPrimitives.ReadUInt16BigEndian(span[4..]);
        var names = new List<string>();
        for (int i = 0; i < count; i++)
        {
            int record = 6 + i * 12;
            if (record + 12 > table.Length)
            {
                break;
            }

            ushort platform = BinaryPrimitives.ReadUInt16BigEndian(span[record..]);
            ushort encoding = BinaryPrimitives.ReadUInt16BigEndian(span[(record + 2)..]);
            ushort nameId = BinaryPrimitives.ReadUInt16BigEndian(span[(record + 6)..]);
            int length = BinaryPrimitives.ReadUInt16BigEndian(span[(record + 8)..]);
            int offset = storage + BinaryPrimitives.ReadUInt16BigEndian(span[(record + 10)..]);
            if (Array.IndexOf(FamilyNameIds, nameId) < 0 || offset + length > table.Length)
            {
                continue;
            }

            string? name = platform switch
            {
                0 or 3 => Encoding.BigEndianUnicode.GetString(table, offset, length),
                1 when encoding == 0 => Encoding.Latin1.GetString(table, offset, length),
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(name) && !names.Contains(name.Trim(), StringComparer.OrdinalIgnoreCase))
            {
                names.Add(name.Trim());
            }
        }

        return names;
    }
}
