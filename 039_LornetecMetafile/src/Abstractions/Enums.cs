namespace Lornetec.Metafile.Abstractions;

/// <summary>A GDI font character set (MS-WMF §2.1.1.5), kept as the byte the records carry.</summary>
internal enum MetafileCharset : byte
{
    Ansi = 0x00,
    Default = 0x01,
    Symbol = 0x02,
    Mac = 0x4D,
    ShiftJis = 0x80,
    Hangul = 0x81,
    Johab = 0x82,
    Gb2312 = 0x86,
    ChineseBig5 = 0x88,
    Greek = 0xA1,
    Turkish = 0xA2,
    Vietnamese = 0xA3,
    Hebrew = 0xB1,
    Arabic = 0xB2,
    Baltic = 0xBA,
    Russian = 0xCC,
    Thai = 0xDE,
    EastEurope = 0xEE,
    Oem = 0xFF,
}

/// <summary>What a player does with an EMF+ dual file, which carries both EMF+ and GDI records.</summary>
internal enum EmfPlusDualPolicy
{
    /// <summary>Play the EMF+ records and skip the GDI fallback records they stand for.</summary>
    EmfPlus,
    /// <summary>Play the GDI fallback records and ignore the EMF+ records.</summary>
    Fallback,
}
