namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StringMatchingCaseExtensions
{
    /// <summary>Ordinal, case-sensitive equality; two nulls are equal (the counterpart of EqualIgnoringCase).</summary>
    public static bool EqualMatchingCase(this string? value, string? other)
    {
        return string.Equals(value, other, StringComparison.Ordinal);
    }
}
