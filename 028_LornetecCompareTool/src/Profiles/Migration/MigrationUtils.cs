/*
 * Maps values between two enum types that are expected to have identical member names, as used
 * when DTO enums are converted into working-model enums. Both overloads first assert that the name
 * lists match, then convert by underlying numeric value. One returns a supplied default for
 * missing input, and the other returns null.
 */
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Enums;

namespace Lornetec.CompareTool.Profiles.Migration;

internal static class MigrationUtils
{
    public static TEnumTo ConvertEquivalent<TEnumFrom, TEnumTo>(
        TEnumFrom? from, TEnumTo defaultValue)
        where TEnumFrom : struct, Enum
        where TEnumTo : struct, Enum
    {
        // The check runs on every call, even when from is null, and enumerates the values of both
        // enums each time.
        Assert.That(AreValidatedValuesEqual<TEnumFrom, TEnumTo>(), $"{typeof(TEnumFrom).Name} is not equivalent to {typeof(TEnumTo).Name}");

        if (!from.HasValue)
        {
            return defaultValue;
        }

        // The conversion uses the underlying number, not the name. The name check above is the
        // only link between the two types.
        return (TEnumTo)Enum.ToObject(typeof(TEnumTo), from);
    }

    /// <summary>
    /// Converts from a TEnumFrom value to the value with the same name in an equivalent, but different type of enum.
    /// </summary>
    [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull("from")]
    public static TEnumTo? ConvertEquivalent<TEnumFrom, TEnumTo>(
        TEnumFrom? from)
        where TEnumFrom : struct, Enum
        where TEnumTo : struct, Enum
    {
        Assert.That(AreValidatedValuesEqual<TEnumFrom, TEnumTo>(), $"{typeof(TEnumFrom).Name} is not equivalent to {typeof(TEnumTo).Name}");

        if (!from.HasValue)
        {
            return null;
        }

        return (TEnumTo)Enum.ToObject(typeof(TEnumTo), from);
    }

    private static bool AreValidatedValuesEqual<TEnum1, TEnum2>()
        where TEnum1 : struct, Enum
        where TEnum2 : struct, Enum
    {
        IEnumerable<string> values1 = EnumUtils.GetValues<TEnum1>().Select(e => e.ToString());
        IEnumerable<string> values2 = EnumUtils.GetValues<TEnum2>().Select(e => e.ToString());
        // Requires the same count and order of names. For example, {None, Single} compared with
        // {None, Double} fails.
        return values1.SequenceEqual(values2);
    }
}
