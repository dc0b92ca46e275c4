namespace Lornetec.Utilities.NetStandard.Chars;

/// <summary>Character classes the text comparers test against.</summary>
public static class CharCode
{
    /// <summary>Dash characters, each as a one-character string: hyphen-minus, the Unicode hyphens and dashes, minus.</summary>
    public static readonly string[] Dashes =
        { "-", "\u2010", "\u2011", "\u2012", "\u2013", "\u2014", "\u2015", "\u2212" };

    /// <summary>Low-line characters, each as a one-character string.</summary>
    public static readonly string[] Underscores = { "_", "\u2017", "\uFF3F" };

    /// <summary>Opening brackets.</summary>
    public static readonly char[] OpenParenthesis = { '(', '[', '{', '\uFF08' };

    /// <summary>Characters that end a sentence.</summary>
    public static readonly char[] SentenceTerminals = { '.', '!', '?', '\u2026', '\u3002', '\uFF01', '\uFF1F' };

    /// <summary>Closing quotation marks.</summary>
    public static readonly char[] CloseQuotation = { '"', '\u201D', '\u00BB', '\u203A', '\u300D', '\u300F' };

    /// <summary>The Unicode text for a character of the Windows Symbol font, when it has one.</summary>
    public static bool TryGetUnicodeFromWindowSymbol(string symbol, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? unicode)
        => WindowsSymbolFont.TryGetUnicode(symbol, out unicode);
}
