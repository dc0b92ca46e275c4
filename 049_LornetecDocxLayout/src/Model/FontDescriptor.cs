/*
 * Describes a font by its name plus classification data: family class, pitch, Panose bytes,
 * charset and a Unicode subset mask.
 */
namespace Lornetec.Docx.Layout.Model;

internal sealed record FontDescriptor
{
    public required string Name { get; init; }

    public FontFamilyClass Family { get; init; }

    public FontPitch Pitch { get; init; }

    public IReadOnlyList<byte> Panose { get; init; } = [];

    public bool NotTrueType { get; init; }

    public string Charset { get; init; } = string.Empty;

    public uint? UnicodeSubsetRange0 { get; init; }

    /// <summary>
    /// True only for a non-empty Panose whose bytes are all zero; an empty list gives false.
    /// </summary>
    public bool HasUnclassifiedPanose =>
        Panose.Count > 0 && Panose.All(static b => b == 0);
}
