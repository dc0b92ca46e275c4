/*
 * Builds the character sets used to classify inserted and deleted text: invisible characters,
 * quotes and apostrophes, dashes, filled and hollow bullets, and ignorable whitespace. Each method
 * starts from a fixed list of character codes and removes the caller's reserved characters. Every
 * call builds a new set that the caller is free to change.
 */
using System.Linq;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Utilities.NetStandard.Chars;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;

namespace Lornetec.Docx.Compare.Diff.SpecialHandling;

/// <summary>
/// Commonly used character classifications for certain types of inserts and deletes.
/// </summary>
internal static class CharacterClassifier
{
    public static CharSet GetInvisibleChars(IReadOnlyCharSet reservedChars)
    {
        var set = new CharSet(CharCode.InvisibleChars);
        set.ExceptWith(reservedChars);
        return set;
    }

    public static CharSet GetQuotes(IReadOnlyCharSet reservedChars)
    {
        var set = new CharSet(CharCode.OpenQuotation);
        set.UnionWith(CharCode.CloseQuotation);
        set.UnionWith(CharCode.Apostrophe);
        set.ExceptWith(reservedChars);
        return set;
    }

    public static CharSet GetDashes(IReadOnlyCharSet reservedChars)
    {
        // Each entry of the dash list must be a one-character string, because char.Parse throws on
        // any other length.
        var set = CharSet.From(CharCode.Dashes.Select(char.Parse));
        set.ExceptWith(reservedChars);
        return set;
    }

    public static CharSet GetFilledBullets(IReadOnlyCharSet reservedChars)
    {
        var set = new CharSet(CharCode.FilledCircleBullets);
        set.ExceptWith(reservedChars);
        return set;
    }

    public static CharSet GetHollowBullets(IReadOnlyCharSet reservedChars)
    {
        var set = new CharSet(CharCode.HollowCircleBullets);
        set.ExceptWith(reservedChars);
        return set;
    }

    public static CharSet GetIgnorableWhitespace(
        SpecialCharacterManager manager,
        IReadOnlyCharSet reservedChars
    )
    {
        var set = new CharSet(CharCode.SpaceSeparators);
        set.ExceptWith(reservedChars);
        // The codec's special characters are added after the reserved ones are removed, so they
        // stay in the set even when they are reserved.
        set.UnionWith(manager.GetSpecialCharactersForType<WhitespaceLongCodec>());
        return set;
    }
}
