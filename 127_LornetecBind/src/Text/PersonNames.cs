/*
 * Supplies pipe-separated alternation lists for building regexes and classifies short text. IsName
 * first rejects an exact title, then accepts any text containing whitespace or a letter that is
 * not lowercase.
 */
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// Title, abbreviation and salutation lists, and checks for titles and names.
/// </summary>
public static class PersonNames
{
    public const string Titles = "Mr|Mrs|Ms|Miss|Dr|Prof|Professor|Sir|Dame|Rev|Reverend|Hon|Honourable";
    public const string Abbreviations = "Mr|Mrs|Ms|Miss|Dr|Prof|Professor|Sir|Dame|Rev|Reverend|Hon|Honourable|Ltd|Co|No|Inc|Pty|Plc|St|e.g|i.e";
    public const string Salutations = "Dear|Sirs|Madam|Madame|Mesdames|Gentlemen";
    public const string LeadingTitles = "Mr|Mrs|Ms|Miss|Dr|Prof|Professor|Sir|Dame|Rev|Reverend|Hon|Honourable|Lady|Lord";

    /// <summary>
    /// The pattern is anchored at both ends and is case-sensitive, so "Dr" and "Prof." match, but
    /// "dr" and "Dr X" do not.
    /// </summary>
    static readonly Regex Title = new($@"^(?:{Titles})\.?\z", RegexOptions.CultureInvariant);

    public static bool IsTitle(ReadOnlySpan<char> text) => Title.IsMatch(text);

    public static bool IsName(ReadOnlySpan<char> text)
    {
        if (IsTitle(text))
            return false;

        if (text.IndexOfAny(" \t\r\n".AsSpan()) >= 0)
            return true;

        // A single all-lowercase word such as "smith" returns false, and so does empty text.
        // Letters from uncased scripts count as not lowercase, so they return true.
        foreach (var c in text)
            if (char.IsLetter(c) && !char.IsLower(c))
                return true;

        return false;
    }
}
