namespace Lornetec.Utilities.NetStandard.Enums;

/// <summary>
/// Enum parsing that accepts only named members: a numeric string such as "42" that
/// Enum.TryParse would turn into an undefined value is refused.
/// </summary>
public static class EnumUtils
{
    public static IEnumerable<TEnum> GetValues<TEnum>() where TEnum : struct, Enum => Enum.GetValues<TEnum>();

    public static bool TryParseDefined<TEnum>(this string? value, out TEnum result) where TEnum : struct, Enum =>
        TryParseDefined(value, false, out result);

    public static bool TryParseDefined<TEnum>(this string? value, bool ignoreCase, out TEnum result)
        where TEnum : struct, Enum
    {
        if (value is not null && Enum.TryParse(value, ignoreCase, out result) && Enum.IsDefined(result))
        {
            return true;
        }

        result = default;
        return false;
    }

    /// <summary>
    /// Throws ArgumentException when the value names no member of TEnum.
    /// </summary>
    public static TEnum ParseDefined<TEnum>(this string? value, bool ignoreCase = false) where TEnum : struct, Enum =>
        TryParseDefined(value, ignoreCase, out TEnum result)
            ? result
            : throw new ArgumentException($"'{value}' is not a defined value of {typeof(TEnum).Name}.", nameof(value));
}
