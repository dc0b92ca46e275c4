/*
 * Maps each SupportedCulture value to the string in its EnumMember attribute, and derives a
 * language code and a CultureInfo from that string.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

namespace Lornetec.Culture;

public static class SupportedCultureExtensions
{
    public static string ToIdentifier(this SupportedCulture culture)
    {
        var enumType = typeof(SupportedCulture);
        var name = Enum.GetName(enumType, culture);
        return enumType.GetField(name)!.GetCustomAttribute<EnumMemberAttribute>()!.Value!;
    }

    /// <summary>
    /// For example, an identifier "en-US" yields "en"; one without a hyphen is returned whole.
    /// </summary>
    public static string ToLanguageCode(this SupportedCulture culture) => culture.ToIdentifier().Split('-')[0];

    public static CultureInfo ToCultureInfo(this SupportedCulture culture) => new(culture.ToIdentifier());
}
