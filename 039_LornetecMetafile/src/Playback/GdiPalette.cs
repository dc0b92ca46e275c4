using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>A logical GDI palette, selected into the DC and indexed by palette-relative colors and DIBs.</summary>
internal sealed class GdiPalette : GdiObject
{
    /// <summary>The palette's colors, in entry order.</summary>
    public SKColor[] Entries { get; set; } = [];

    /// <summary>
    /// The stock DEFAULT_PALETTE: the 20 static system colors, dark and light halves around the
    /// four reserved grays.
    /// </summary>
    public static readonly GdiPalette Default = new()
    {
        Entries =
        [
            new SKColor(0x00, 0x00, 0x00), new SKColor(0x80, 0x00, 0x00), new SKColor(0x00, 0x80, 0x00),
            new SKColor(0x80, 0x80, 0x00), new SKColor(0x00, 0x00, 0x80), new SKColor(0x80, 0x00, 0x80),
            new SKColor(0x00, 0x80, 0x80), new SKColor(0xC0, 0xC0, 0xC0), new SKColor(0xC0, 0xDC, 0xC0),
            new SKColor(0xA6, 0xCA, 0xF0), new SKColor(0xFF, 0xFB, 0xF0), new SKColor(0xA0, 0xA0, 0xA4),
            new SKColor(0x80, 0x80, 0x80), new SKColor(0xFF, 0x00, 0x00), new SKColor(0x00, 0xFF, 0x00),
            new SKColor(0xFF, 0xFF, 0x00), new SKColor(0x00, 0x00, 0xFF), new SKColor(0xFF, 0x00, 0xFF),
            new SKColor(0x00, 0xFF, 0xFF), new SKColor(0xFF, 0xFF, 0xFF),
        ],
    };
}
