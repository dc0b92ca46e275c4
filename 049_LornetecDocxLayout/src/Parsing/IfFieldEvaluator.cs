using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Evaluates a Word <c>IF</c> field to the branch Word displays.
/// </summary>
internal static class IfFieldEvaluator
{
    /// <summary>
    /// True when <paramref name="instruction"/> is an <c>IF</c> field instruction (case-insensitive
    /// keyword, e.g. <c> IF "x" = "x" "A" "B" </c>).
    /// </summary>
    public static bool IsIfInstruction(string? instruction) =>
        IsIfInstruction(HeadwordAndArgs(instruction));

    /// <summary>
    /// An empty token list is never an IF, which covers a null or blank instruction.
    /// </summary>
    public static bool IsIfInstruction(IReadOnlyList<string> args) =>
        args.Count > 0 && args[0].Equals("IF", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Evaluates an <c>IF</c> field instruction to the branch text Word displays. Returns
    /// <c>null</c> when the instruction is not a recognized IF field (the caller keeps the raw code)
    /// or its operator is a form this evaluator does not model.
    /// </summary>
    public static string? Evaluate(string? instruction) =>
        Evaluate(HeadwordAndArgs(instruction));

    public static string? Evaluate(IReadOnlyList<string> args)
    {
        // For true with only four tokens, index 4 lies beyond the list. The branch is then shown
        // as empty text rather than as an unevaluated field.
        if (SelectedBranch(args) is { } index && index < args.Count)
        {
            return args[index];
        }

        // With an unmodelled operator the result is null, so the caller keeps the raw field code
        // instead of showing an empty branch.
        return SelectedBranch(args) is null ? null : string.Empty;
    }

    /// <summary>
    /// Returns the zero-based argument index of the branch the IF selects: <c>4</c> (the first result
    /// expression) when the comparison holds, <c>5</c> (the optional else expression) when it
    /// does not. Returns <c>null</c> for a non-IF instruction or an unmodeled comparison operator.
    /// </summary>
    public static int? SelectedBranch(IReadOnlyList<string> args)
    {
        // Keyword, left operand, operator and right operand are required; fewer than four tokens
        // leaves nothing to compare.
        if (args.Count < 4 || !args[0].Equals("IF", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return Compare(args[1], args[2], args[3]) switch
        {
            null => null,
            true => 4,
            false => 5,
        };
    }

    /// <summary>
    /// Applies Word's IF comparison to two argument tokens: a numeric compare when both sides are
    /// numbers, an equality-or-wildcard test for <c>=</c> / <c>&lt;&gt;</c>, and a case-insensitive
    /// ordinal compare for the four ordering operators. Returns <c>null</c> for an operator this
    /// evaluator does not model.
    /// </summary>
    private static bool? Compare(string left, string op, string right)
    {
        // Thousands separators and exponents are not accepted, so "1,000" or "1e3" is compared as
        // text. For example, "10" > "9" is true as numbers, but as text "10" sorts before "9".
        const NumberStyles numberStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;

        // The numeric compare applies only when both sides parse. "2" = "2.0" is true, while "2" =
        // "two" falls through to the text comparison.
        if (double.TryParse(left, numberStyles, CultureInfo.InvariantCulture, out var l) &&
            double.TryParse(right, numberStyles, CultureInfo.InvariantCulture, out var r))
        {
            var result = l.CompareTo(r);
            return op switch
            {
                "=" => result == 0,
                "<>" => result != 0,
                "<" => result < 0,
                "<=" => result <= 0,
                ">" => result > 0,
                ">=" => result >= 0,
                _ => null,
            };
        }

        // Wildcards are read only from the right operand, so "abc" = "a*" is true and "a*" = "abc"
        // is false.
        return op switch
        {
            "=" => WildcardEquals(left, right),
            "<>" => !WildcardEquals(left, right),
            "<" => string.Compare(left, right, StringComparison.OrdinalIgnoreCase) < 0,
            "<=" => string.Compare(left, right, StringComparison.OrdinalIgnoreCase) <= 0,
            ">" => string.Compare(left, right, StringComparison.OrdinalIgnoreCase) > 0,
            ">=" => string.Compare(left, right, StringComparison.OrdinalIgnoreCase) >= 0,
            _ => null,
        };
    }

    /// <summary>
    /// True when <paramref name="text"/> equals <paramref name="pattern"/> with wildcard expansion
    /// applied: <c>*</c> matches any run of characters, <c>?</c> exactly one. Comparison is
    /// case-insensitive. A pattern with no wildcards is a plain equality, so the wildcard machinery
    /// runs only when the pattern asks for it.
    /// </summary>
    private static bool WildcardEquals(string text, string pattern)
    {
        if (!pattern.Contains('*') && !pattern.Contains('?'))
        {
            return string.Equals(text, pattern, StringComparison.OrdinalIgnoreCase);
        }

        // Every non-wildcard character is escaped, so regex metacharacters in the pattern match
        // literally.
        var regex = new StringBuilder("^");
        foreach (var c in pattern)
        {
            regex.Append(c switch
            {
                '*' => ".*",
                '?' => ".",
                _ => Regex.Escape(c.ToString()),
            });
        }

        regex.Append('$');
        // Singleline lets the wildcards also match newlines inside field text.
        return Regex.IsMatch(text, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    /// <summary>
    /// Splits an instruction into its argument tokens with the shared
    /// <see cref="FieldInstructionParser.ScanTokens"/> scanner. The first token is the keyword.
    /// </summary>
    private static List<string> HeadwordAndArgs(string? instruction) =>
        FieldInstructionParser.ScanTokens(instruction ?? string.Empty, preserveEmptyArgs: true);
}
