using System.Text;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Classifies and dissects field instruction text (FieldCode / fldSimple.Instruction):
/// double quotes delimit multi-word arguments, a backslash escapes a following quote or backslash, and
/// any other backslash is kept as part of its token (switches such as \h or \* MERGEFORMAT).
/// </summary>
internal static class FieldInstructionParser
{
    /// <summary>Sentinels around a pre-wrapped argument value. Characters between them are taken verbatim as
    /// one token: quotes, backslashes and whitespace inside lose their special meaning.</summary>
    internal const char EmbeddedArgumentOpen = '\u0001';
    /// <summary>See <see cref="EmbeddedArgumentOpen"/>.</summary>
    internal const char EmbeddedArgumentClose = '\u0002';

    /// <summary>FieldKind of a field instruction's leading field type, case-insensitive ("PAGE " or
    /// "PAGE \* MERGEFORMAT" → Page). Unrecognized types → Other.</summary>
    internal static FieldKind Classify(string instruction) => Tokenize(instruction).FirstOrDefault()?.ToUpperInvariant() switch
    {
        "PAGE" => FieldKind.Page,
        "NUMPAGES" => FieldKind.NumPages,
        "SECTIONPAGES" => FieldKind.SectionPages,
        "PAGEREF" => FieldKind.PageRef,
        "REF" => FieldKind.Ref,
        "NOTEREF" => FieldKind.NoteRef,
        "LISTNUM" => FieldKind.ListNum,
        "DOCPROPERTY" or "DOCVARIABLE" => FieldKind.DocProperty,
        _ => FieldKind.Other
    };

    /// <summary>Target of a reference instruction ("REF _Ref12 \h" → "_Ref12"): the first non-switch token
    /// after the field type, skipping the argument of a \#, \* or \@ format switch; null when absent.</summary>
    internal static string? ReferenceTarget(string instruction) => ReferenceTarget(Tokenize(instruction));

    /// <summary>See <see cref="ReferenceTarget(string)"/>; works on already tokenized instruction text.</summary>
    internal static string? ReferenceTarget(IReadOnlyList<string> tokens)
    {
        for (var i = 1; i < tokens.Count; i++)                                   // tokens[0] is the field-type token
        {
            var token = tokens[i];
            // Empty tokens appear only when the caller tokenized with preserveEmptyArgs; they are
            // never taken as the target.
            if (token.Length == 0)
                continue;
            if (!token.StartsWith('\\'))
                return token;
            // The `or` pattern applies to token[1], so this matches exactly "\#", "\*" and "\@".
            // Attached forms such as "\*MERGEFORMAT" are longer and are skipped as switches
            // without consuming the next token.
            if (token.Length == 2 && token[1] is '#' or '*' or '@')
                i++;                                                             // format switch: its argument is not the target
        }
        return null;
    }

    /// <summary>Value of the first \* switch other than MERGEFORMAT, or null when absent.</summary>
    internal static string? NumericFormatSwitch(string instruction)
    {
        foreach (var (switchToken, value) in TokenizeSwitches(instruction))
            if (value != null && !value.Equals("MERGEFORMAT", StringComparison.OrdinalIgnoreCase))
                return value;
        return null;
    }

    /// <summary>True iff the instruction has a \* MERGEFORMAT switch.</summary>
    internal static bool HasMergeFormat(string instruction)
    {
        foreach (var (switchToken, value) in TokenizeSwitches(instruction))
            if (value != null && value.Equals("MERGEFORMAT", StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    /// <summary>
    /// \* switch + argument pairs. The argument is either attached to the switch token ("\*MERGEFORMAT") or
    /// the following token ("\* MERGEFORMAT"); null when a bare switch ends the instruction.
    /// </summary>
    private static IEnumerable<(string Switch, string? Argument)> TokenizeSwitches(string instruction)
    {
        var tokens = Tokenize(instruction);
        for (var i = 0; i < tokens.Count; i++)
        {
            var token = tokens[i];
            if (!token.StartsWith("\\*", StringComparison.Ordinal))
                continue;                                                        // not a \* switch
            if (token.Length > 2)
                yield return (token, token[2..]);                                // \*ROMAN, \*MERGEFORMAT
            else if (i + 1 < tokens.Count)
                yield return (token, tokens[++i]);                               // bare switch followed by its argument
            else
                yield return (token, null);                                      // bare switch at the end
        }
    }

    /// <summary>Field-instruction tokens: quote-aware split (ScanTokens, decoded view).</summary>
    internal static List<string> Tokenize(string instruction) => ScanTokens(instruction);

    /// <summary>
    /// Field-code word tokenization: a double quote toggles quoting; a backslash escapes a following quote or
    /// backslash; whitespace outside quotes separates tokens. Decoded view — quotes and escape backslashes
    /// removed; spans for source mapping live in <see cref="ScanTokenSpans"/>.
    /// </summary>
    internal static List<string> ScanTokens(string instruction, bool preserveEmptyArgs = false) =>
        [.. ScanTokenSpans(instruction, preserveEmptyArgs).Select(t => t.Text)];

    /// <summary>
    /// The same lexer, emitting spans: decoded token text with its instruction span. Quoted contents preserve
    /// whitespace verbatim (one token). With <paramref name="preserveEmptyArgs"/>, a token that was started but
    /// stayed empty (e.g. "") is kept.
    /// </summary>
    internal static List<TokenSpan> ScanTokenSpans(string instruction, bool preserveEmptyArgs = false)
    {
        var result = new List<TokenSpan>();
        var token = new StringBuilder();                                          // decoded pieces of the current token
        var quoted = false;
        var tokenHasStart = false;
        var tokenStart = -1;
        var sourceEnd = -1;
        // Single place the accumulating token begins.
        void StartTokenIfNeeded(int at)
        {
            // The first start wins, so in ab"cd" the span starts at index 0, not after the quote.
            if (tokenHasStart) return;
            tokenHasStart = true;
            tokenStart = at;
            sourceEnd = -1;
        }
        void EmitToken(int end)
        {
            // With preserveEmptyArgs, a started token is emitted even when empty; otherwise only non-empty ones.
            if (preserveEmptyArgs ? tokenHasStart : token.Length > 0)
                result.Add(new TokenSpan(token.ToString(), tokenStart >= 0 ? tokenStart : end, sourceEnd >= 0 ? sourceEnd : end));
            token.Clear();
            tokenHasStart = false;
            tokenStart = -1;
            sourceEnd = -1;
        }
        var i = 0;
        var embeddedArgument = false;
        while (i < instruction.Length)
        {
            var c = instruction[i];
            // Sentinels are checked before the embeddedArgument tests, so they never nest: an open
            // sentinel inside an argument emits the text so far and starts a new token.
            if (c == EmbeddedArgumentOpen)
            {
                // The sentinel is stripped here; its contents form a token of their own.
                if (!quoted)
                    EmitToken(i);
                embeddedArgument = true;
                StartTokenIfNeeded(i + 1);                                         // span starts after the delimiter
                i++;
                continue;
            }
            if (c == EmbeddedArgumentClose)
            {
                embeddedArgument = false;
                // Inside quotes the close sentinel neither ends the token nor marks its end; the
                // token runs on to the closing quote.
                if (!quoted)
                {
                    sourceEnd = i;
                    EmitToken(i);
                }
                i++;
                continue;
            }
            // An escaped backslash must not itself escape a following quote delimiter (path\"A" file names):
            // the quote still toggles.
            if (!embeddedArgument && c == '\\' && i + 1 < instruction.Length && instruction[i + 1] is '"' or '\\')
            {
                StartTokenIfNeeded(i);
                token.Append(instruction[i + 1]);                                 // escaped form collapses to the bare character
                // Text after a closing quote or sentinel extends the same token, so the recorded
                // end is discarded and falls back to the separator position.
                sourceEnd = -1;
                i += 2;
                continue;
            }
            if (!embeddedArgument && c == '"')
            {
                if (quoted)
                {
                    // A closing quote does not emit. Trailing characters join the token, so "a b"c
                    // gives "a bc", and End is reset to the following separator.
                    quoted = false;                                               // closing quote ends the span
                    sourceEnd = i;
                    i++;
                    continue;
                }
                quoted = true;
                // The token is started even if nothing follows, so with preserveEmptyArgs, REF ""
                // yields an empty token with Start 5 and End 5.
                StartTokenIfNeeded(i + 1);                                         // span starts after the opening quote
                i++;
                continue;
            }
            if (!embeddedArgument && !quoted && char.IsWhiteSpace(c))
            {
                EmitToken(i);
                i++;
                continue;
            }
            // Inside an embedded argument, quotes, backslashes and whitespace all reach this point
            // and are kept verbatim.
            StartTokenIfNeeded(i);
            token.Append(c);
            sourceEnd = -1;
            i++;
        }
        // Flushes the last token. An unterminated quote or sentinel still yields its contents,
        // ending at the instruction length.
        EmitToken(instruction.Length);
        return result;
    }
    /// <summary>Wraps an argument value in the sentinels above after scrubbing any sentinel characters
    /// from the value.</summary>
    internal static string WrapEmbeddedArgument(string value)
    {
        // A stray close sentinel in the value would end the embedded token early, and an open one
        // would split it. The IndexOf test skips the Replace calls in the usual case.
        if (value.IndexOf(EmbeddedArgumentOpen) >= 0 || value.IndexOf(EmbeddedArgumentClose) >= 0)
            value = value.Replace(EmbeddedArgumentOpen.ToString(), string.Empty).Replace(EmbeddedArgumentClose.ToString(), string.Empty);
        return $"{EmbeddedArgumentOpen}{value}{EmbeddedArgumentClose}";
    }
}
