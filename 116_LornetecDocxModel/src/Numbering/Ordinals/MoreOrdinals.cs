namespace Lornetec.Docx.Model.Numbering.Ordinals;

/// <summary>
/// Upper-case Russian letters as Word numbers with them (russianUpper): the 29 letters without
/// Ё, Й, Ъ and Ь, repeated on each pass (А ... Я, АА, ББ ...).
/// </summary>
public class RussianUpper : RepeatingArrayOrdinal
{
    static readonly char[] characters = "АБВГДЕЖЗИКЛМНОПРСТУФХЦЧШЩЫЭЮЯ".ToCharArray();
    public RussianUpper() : base(OrdinalFormat.RussianUpper, characters) { }
}

/// <summary>
/// Lower-case form of <see cref="RussianUpper"/> (russianLower).
/// </summary>
public class RussianLower : RepeatingArrayOrdinal
{
    static readonly char[] characters = "абвгдежзиклмнопрстуфхцчшщыэюя".ToCharArray();
    public RussianLower() : base(OrdinalFormat.RussianLower, characters) { }
}

/// <summary>
/// Upper-case Greek letters (Α ... Ω, 24 letters), repeated on each pass, for the custom Greek
/// number format.
/// </summary>
public class GreekUpper : RepeatingArrayOrdinal
{
    static readonly char[] characters = "ΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩ".ToCharArray();
    public GreekUpper() : base(OrdinalFormat.CustomGreekUpper, characters) { }
}

/// <summary>
/// Lower-case Greek letters (α ... ω, 24 letters, no final sigma), repeated on each pass.
/// </summary>
public class GreekLower : RepeatingArrayOrdinal
{
    static readonly char[] characters = "αβγδεζηθικλμνξοπρστυφχψω".ToCharArray();
    public GreekLower() : base(OrdinalFormat.CustomGreekLower, characters) { }
}

/// <summary>
/// Hexadecimal numbers with upper-case digits (hex): 10 gives A, 31 gives 1F.
/// </summary>
public class HexOrdinal : LexicographicOrdinal
{
    static readonly char[] characters = "0123456789ABCDEF".ToCharArray();
    public HexOrdinal() : base(OrdinalFormat.Hex, characters) { }
}
