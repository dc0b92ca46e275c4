/*
 * Maps an OrdinalFormat to a new Ordinal instance, creating a fresh object on every call. Formats
 * without a case throw ArgumentOutOfRangeException, so supporting a new format means adding a case
 * here as well as a subclass. Several formats share one implementation. The custom Greek formats
 * map to GreekUpper and GreekLower.
 */
using System;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

internal static class OrdinalFactory
{
    public static Ordinal Create(OrdinalFormat format)
    {
        switch (format)
        {
            case OrdinalFormat.Decimal:
                return new DecimalOrdinal();
            case OrdinalFormat.LowerLetter:
                return new LowerLetter();
            case OrdinalFormat.UpperLetter:
                return new UpperLetter();
            case OrdinalFormat.LowerRoman:
                return new LowerRoman();
            case OrdinalFormat.UpperRoman:
                return new UpperRoman();
            case OrdinalFormat.Bullet:
                return new Bullet();
            case OrdinalFormat.None:
                return new NoneOrdinal();
            case OrdinalFormat.DecimalZero:
                return new DecimalZero();
            case OrdinalFormat.RussianUpper:
                return new RussianUpper();
            case OrdinalFormat.RussianLower:
                return new RussianLower();
            case OrdinalFormat.Hebrew1:
                return new Hebrew1();
            case OrdinalFormat.Hebrew2:
                return new Hebrew2();
            case OrdinalFormat.ArabicAbjad:
                return new ArabicAbjad();
            case OrdinalFormat.Ordinal:
                return new OrdinalOrdinal();
            case OrdinalFormat.OrdinalText:
                return new OrdinalText();
            case OrdinalFormat.CardinalText:
                return new CardinalText();
            case OrdinalFormat.CustomGreekUpper:
                return new GreekUpper();
            case OrdinalFormat.CustomGreekLower:
                return new GreekLower();
            case OrdinalFormat.Chicago:
                return new ChicagoOrdinal();
            case OrdinalFormat.Hex:
                return new HexOrdinal();
            case OrdinalFormat.JapaneseCounting:
                return new JapaneseCounting();
            // Both Taiwanese counting formats build JapaneseCounting, so the object returned
            // reports JapaneseCounting as its Format rather than the format that was requested.
            case OrdinalFormat.TaiwaneseCounting:
                return new JapaneseCounting();
            case OrdinalFormat.TaiwaneseCountingThousand:
                return new JapaneseCounting();
            // Any enum value not listed above, including values cast from an out-of-range integer,
            // ends up here.
            default:
                throw new ArgumentOutOfRangeException(nameof(format), format, "unhandled ordinal format");
        }
    }
}
