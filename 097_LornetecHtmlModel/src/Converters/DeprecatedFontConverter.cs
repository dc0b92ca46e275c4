/*
 * Translates the size, color and face attributes of a legacy font element into CSS properties
 * added to a Style. Color and face are passed through as text. Size, either absolute or relative
 * to a base of 3, is mapped to a pixel font size through a fixed table.
 */
using System;
using System.Globalization;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using HtmlAgilityPack;

namespace Lornetec.Html.Model.Converters;
internal static class DeprecatedFontConverter
{
    public static void ToImpliedStyle(HtmlNode node, Style style)
    {
        Assert.That(node.Name == H.font, $"{nameof(node)}.{nameof(node.Name)} == {nameof(H)}.{nameof(H.font)}");
        var size = node.Attributes["size"];
        if (size is not null)
        {
            style.AddFontSize(ConvertSizeTo(size.Value));
        }

        var color = node.Attributes["color"];
        if (color is not null)
        {
            style.AddFontColor(color.Value);
        }

        var face = node.Attributes["face"];
        if (face is not null)
        {
            style.AddFontFamily(face.Value);
        }
    }

    private static string ConvertSizeTo(string size)
    {
        // A signed size is an offset from the base size 3, so "+2" gives 5 and "-1" gives 2; an
        // unsigned size is used as is.
        var (sign, value) = ParseSize(size);
        int fontSize;
        if (sign is not null)
        {
            switch (sign)
            {
                case '+':
                    fontSize = 3 + value;
                    break;
                case '-':
                    fontSize = 3 - value;
                    break;
                default:
                    throw new InvalidCaseException(sign);
            }
        }
        else
        {
            fontSize = value;
        }

        // Sizes outside 1 to 7 fall back to 16px, the same as size 3. This includes the 0 produced
        // by unparseable input, and "+5", which gives 8.
        return fontSize switch
        {
            1 => "10px",
            2 => "13px",
            3 => "16px",
            4 => "18px",
            5 => "24px",
            6 => "32px",
            7 => "48px",
            _ => "16px",
        };
    }

    /// <summary>
    /// Returns the leading sign, if there is one, and the number after it, read with invariant
    /// culture.
    /// </summary>
    private static (char? sign, int value) ParseSize(string size)
    {
        // An empty string or text that isn't a whole number yields 0, which falls back to the default size.
        if (size.Length > 0 && size[0] is '+' or '-')
        {
            return (size[0], int.TryParse(size.AsSpan(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var relative) ? relative : 0);
        }
        else
        {
            return (null, int.TryParse(size, NumberStyles.Integer, CultureInfo.InvariantCulture, out var absolute) ? absolute : 0);
        }
    }
}
