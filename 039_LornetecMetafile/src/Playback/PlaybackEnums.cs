namespace Lornetec.Metafile.Playback;

/// <summary>EMF+ line cap types (MS-EMFPLUS §2.1.1.18).</summary>
internal enum PlusLineCap : byte
{
    Flat = 0x00,
    Square = 0x01,
    Round = 0x02,
    Triangle = 0x03,
    NoAnchor = 0x10,
    SquareAnchor = 0x11,
    RoundAnchor = 0x12,
    DiamondAnchor = 0x13,
    ArrowAnchor = 0x14,
    Custom = 0xFF,
}

/// <summary>EMF+ brush types (MS-EMFPLUS §2.1.1.3).</summary>
internal enum PlusBrushKind
{
    Solid = 0,
    Hatch = 1,
    Texture = 2,
    PathGradient = 3,
    LinearGradient = 4,
}
