using System.Collections.Generic;
using System.Text;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// One token of a field instruction (w:instrText / w:fldSimple/@w:instr): a switch such as
/// <c>\l</c> or <c>\*</c>, or an argument (the field name, a bare word or a quoted text).
/// </summary>
internal abstract record InstrTextToken
{
    public sealed record Arg(string Text) : InstrTextToken;

    public sealed record Switch(string Text) : InstrTextToken;
}

/// <summary>
/// Splits a field instruction into tokens. Tokens are separated by white space; a quoted text is
/// one argument without its quotes, where <c>\"</c> and <c>\\</c> stand for a quote and a
/// backslash; a backslash outside quotes starts a switch, which runs to the next white space or
/// quote (so <c>\* MERGEFORMAT</c> gives the switch <c>\*</c> and the argument <c>MERGEFORMAT</c>).
/// </summary>
internal static class InstrTextTokenizer
{
    public static IEnumerable<InstrTextToken> Tokenize(string text)
    {
        var i = 0;
        while (i < text.Length)
        {
            var c = text[i];
            if (char.IsWhiteSpace(c))
            {
                i++;
                continue;
            }

            if (c == '"')
            {
                var quoted = new StringBuilder();
                i++;
                while (i < text.Length && text[i] != '"')
                {
                    if (text[i] == '\\' && i + 1 < text.Length && (text[i + 1] == '"' || text[i + 1] == '\\'))
                    {
                        i++;
                    }

                    quoted.Append(text[i]);
                    i++;
                }

                // Skips the closing quote; an unclosed quote runs to the end.
                i++;
                yield return new InstrTextToken.Arg(quoted.ToString());
                continue;
            }

            var start = i;
            i++;
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '"' && (c == '\\' || text[i] != '\\'))
            {
                i++;
            }

            var word = text[start..i];
            yield return c == '\\' ? new InstrTextToken.Switch(word) : new InstrTextToken.Arg(word);
        }
    }
}
