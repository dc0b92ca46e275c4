namespace Lornetec.Metafile.Dib;

/// <summary>How a DIB's color table is to be read (MS-WMF §2.1.1.9).</summary>
internal enum DibColorUsage : uint
{
    /// <summary>The table holds literal RGB colors.</summary>
    RgbColors = 0,
    /// <summary>The table holds 16-bit indexes into the current logical palette.</summary>
    PalColors = 1,
    /// <summary>No table; pixel values index the system palette directly.</summary>
    PalIndices = 2,
}

/// <summary>A DIB's pixel storage (MS-WMF §2.1.1.7).</summary>
internal enum DibCompression : uint
{
    Rgb = 0,
    Rle8 = 1,
    Rle4 = 2,
    BitFields = 3,
    Jpeg = 4,
    Png = 5,
    AlphaBitFields = 6,
    Cmyk = 0x0B,
    CmykRle8 = 0x0C,
    CmykRle4 = 0x0D,
}

/// <summary>How the fourth byte of a 32-bit DIB pixel is treated.</summary>
internal enum DibAlphaMode
{
    /// <summary>The fourth byte is ignored; every pixel is opaque.</summary>
    Opaque,
    /// <summary>The fourth byte is alpha and the color channels are already multiplied by it.</summary>
    Premultiplied,
}
