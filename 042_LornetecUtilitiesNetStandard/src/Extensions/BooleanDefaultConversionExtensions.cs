namespace Lornetec.Utilities.NetStandard.Extensions;

public static class BooleanDefaultConversionExtensions
{
    /// <summary>
    /// "true"/"false" in any letter case (surrounding spaces ignored); null, empty or any other
    /// text gives <paramref name="defaultValue"/>.
    /// </summary>
    public static bool ToBoolean(this string? value, bool defaultValue)
    {
        return bool.TryParse(value?.Trim(), out var result) ? result : defaultValue;
    }
}
