namespace Lornetec.Utilities.NetStandard.Extensions;

public static class BooleanConversionExtensions
{
    /// <summary>
    /// True only for "true" in any letter case (surrounding spaces ignored); null, empty and any
    /// other text give false.
    /// </summary>
    public static bool ToBoolean(this string? value)
    {
        return bool.TryParse(value?.Trim(), out var result) && result;
    }
}
