namespace Lornetec.Bind.Text;

/// <summary>
/// Telling where a sentence ends. There are different ways of doing this, and which one is right
/// depends on what the sentences are used for, so this is a utility provided rather than a
/// segmentation decided here.
/// </summary>
public static class Sentences
{
    /// <summary>
    /// Entries carry no final dot, because the word is compared without the '.' at `at`. They match
    /// case-sensitively.
    /// </summary>
    private static readonly HashSet<string> Abbreviations = new HashSet<string>("Mr|Mrs|Ms|Miss|Dr|Prof|Professor|Sir|Dame|Rev|Reverend|Hon|Honourable|Ltd|Co|No|Inc|Pty|Plc|St|e.g|i.e".Split('|'));

    /// <summary>
    /// Whether a position in this text is the actual end of a sentence: a '.', '!' or '?' followed
    /// by a space, or the end of the text. A run of terminators counts once, at its last one, and
    /// a closing quote after one belongs to that sentence. A '.', unlike the other two, may be a
    /// title, an initial, or a decimal number, so those are ruled out rather than treating every
    /// full stop as ending a sentence.
    /// </summary>
    public static bool Ends(string s, int i)
    {
        // When i is a closing quote, the terminator is looked for just before it, so the quote
        // ends with its sentence.
        int at = s[i] is '"' or '\'' or '’' or '”' && i > 0 ? i - 1 : i;
        bool terminator = s[at] is '.' or '!' or '?';
        // The next character must be whitespace, so in "?!" only the last one counts, and "3.14"
        // is not an end.
        if (!terminator || (i + 1 < s.Length && !char.IsWhiteSpace(s[i + 1]))) return false;
        if (s[at] != '.') return true;

        // A full stop is left wherever it abbreviates something rather than closing a sentence.
        int after = i + 1;
        while (after < s.Length && char.IsWhiteSpace(s[after])) after++;
        if (after < s.Length && char.IsLower(s[after])) return false;   // A sentence cannot begin with one
        if (at == 0) return true;
        char before = s[at - 1];
        // "J. Smith" and the second letter of "U.S." are initials.
        if (char.IsUpper(before) && (at < 2 || s[at - 2] == '.' || char.IsWhiteSpace(s[at - 2])))
            return false;   // An initial, whether or not its letters are dotted up
        int wordAt = at;
        while (wordAt > 0 && !char.IsWhiteSpace(s[wordAt - 1])) wordAt--;
        // Opening brackets and quotes are stripped, so "(e.g." is found as "e.g".
        return !Abbreviations.Contains(s[wordAt..at].TrimStart('(', '"', '\'', '‘', '“'));
    }

    /// <summary>
    /// Whether a position in this text is one where a clause ends, whether or not a sentence with
    /// it: a sentence end always counts, and so does a ':' or ';' at the end of one.
    /// </summary>
    public static bool EndsClause(string s, int i)
        => Ends(s, i)
           || ((s[i] is ':' or ';') && (i + 1 == s.Length || char.IsWhiteSpace(s[i + 1])));
}
