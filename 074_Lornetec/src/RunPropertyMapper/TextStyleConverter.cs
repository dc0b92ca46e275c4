using System.Collections.Generic;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Styles.Properties;
using RedlineStyleMapping;

namespace RunPropertyMapper;

/// <summary>
/// Turns a configured redline text style into the run properties it sets, for callers that merge
/// them into existing run properties.
/// </summary>
internal static class TextStyleConverter
{
    public static IEnumerable<StyleProperty> ToRunProperties(RedlineTextStyle style)
    {
        return style.StyleProperties();
    }
}
