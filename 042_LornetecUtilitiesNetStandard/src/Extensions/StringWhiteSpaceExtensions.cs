namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>Blank-string handling.</summary>
public static class StringWhiteSpaceExtensions
{
    /// <summary>Null when the value is null, empty or only white space; otherwise the value itself.</summary>
    public static string? NullIfWhiteSpace(this string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
