namespace Lornetec.Metafile.Playback;

/// <summary>
/// The GDI+ pixel-format constants embedded in EMF+ image records, which are not the
/// <c>BITCOUNT_*</c> values the EMF header uses for its device bitmaps.
/// </summary>
internal static class EmfPlusPixelFormat
{
    /// <summary>
    /// Bits 8–15 of each constant hold the bits per pixel, e.g. Rgb24 has 0x18 = 24 and Argb64 has
    /// 0x40 = 64.
    /// </summary>
    public const uint Indexed1 = 0x00030101;
    public const uint Indexed4 = 0x00030402;
    public const uint Indexed8 = 0x00030803;
    public const uint Gray16 = 0x00101004;
    public const uint Rgb555 = 0x00021005;
    public const uint Rgb565 = 0x00021006;
    public const uint Argb1555 = 0x00061007;
    public const uint Rgb24 = 0x00021808;
    public const uint Rgb32 = 0x00022009;
    public const uint Argb32 = 0x0026200A;
    public const uint Pargb32 = 0x000E200B;
    public const uint Rgb48 = 0x0010300C;
    public const uint Argb64 = 0x0034400D;
    public const uint Pargb64 = 0x001A400E;
    /// <summary>
    /// This flag is set in all three Indexed formats; the decoder expects a palette ahead of the
    /// pixel rows when it is present.
    /// </summary>
    public const uint IndexedFlag = 0x00010000;

    /// <summary>Formats the decoder handles directly; anything else (48/64bpp etc.)
    /// is not supported.</summary>
    public static bool IsSupported(uint format) => format is
        Rgb555 or Rgb565 or Rgb24 or Rgb32 or Indexed1 or Indexed4 or Indexed8
        or Argb1555 or Pargb32 or Gray16 or Argb32;

    /// <summary>
    /// For example, Rgb565 (0x00021006) gives 0x10 = 16 bits per pixel.
    /// </summary>
    public static int BitsPerPixel(uint format) => (int)((format >> 8) & 0xFF);

    /// <summary>
    /// Unknown formats show as hex, so the unsupported-image reason still names them.
    /// </summary>
    public static string Name(uint format) => format switch
    {
        Indexed1 => "1bppIndexed",
        Indexed4 => "4bppIndexed",
        Indexed8 => "8bppIndexed",
        Gray16 => "16bppGrayScale",
        Rgb555 => "16bppRGB555",
        Rgb565 => "16bppRGB565",
        Argb1555 => "16bppARGB1555",
        Rgb24 => "24bppRGB",
        Rgb32 => "32bppRGB",
        Argb32 => "32bppARGB",
        Pargb32 => "32bppPARGB",
        Rgb48 => "48bppRGB",
        Argb64 => "64bppARGB",
        Pargb64 => "64bppPARGB",
        _ => $"0x{format:X8}",
    };
}
