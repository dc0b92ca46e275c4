using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Format.Utils;

using System;
using Styles;

public static class Conversions
{
    /// <summary>
    /// Convert a XML "StOnOff" attribute to a C# bool.
    /// Null values are interpreted as true.
    /// </summary>
    public static bool StOnOffToBool(IReadOnlyXAttribute? attribute) => attribute == null || attribute.Value switch
    {
        "true" => true,
        "false" => false,
        "1" => true,
        "0" => false,
        "on" => true,
        "off" => false,
        _ => true,
    };

    /// <summary>
    /// Always writes the short "1"/"0" form in w:val.
    /// </summary>
    public static IReadOnlyXAttribute BoolToStOnOff(bool value) => new XAttribute(XNames.W.val, value ? "1" : "0");

    /// <summary>
    /// Convert a XML "CT_OnOff" element to a C# bool.
    /// Null elements are interpreted as false.
    /// Checks against the w:val attribute.
    /// </summary>
    public static bool CtOnOffToBool(IReadOnlyXElement? element) => element != null && StOnOffToBool(element.Attribute(XNames.W.val));

    /// <summary>
    /// Parses a universal measure to its integer value, ignoring any unit. See the OpenXML spec for formatting:
    /// http://www.datypic.com/sc/ooxml/t-w_ST_UniversalMeasure.html
    /// </summary>
    public static int ParseUniversalMeasure(string measure)
    {
        // Plain numbers parse here and are truncated toward zero, e.g. "720.9" gives 720 and
        // "-0.5" gives 0.
        if (float.TryParse(measure, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var result))
        {
            return (int)result;
        }

        // Values with a unit suffix fall back to their leading integer, so "12.5pt" gives 12 and
        // the fraction and unit are dropped.
        var match = System.Text.RegularExpressions.Regex.Match(measure, @"^-?\d+");
        if (match.Success)
        {
            return int.Parse(match.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // Input with no leading digits, such as an empty string or "pt", throws.
        throw new FormatException("Cannot parse value " + measure);
    }

    /// <summary>
    /// Get the indentation from an w:ind element in points.
    /// See: http://www.datypic.com/sc/ooxml/e-w_ind-1.html
    /// </summary>
    public static int GetIndentInPts(Indent ind)
    {
        // Get all ind values as a dictionary, keyed on the attribute name

        var attrValues = ind.Attributes.ToDictionary(a => a.Name, a => a.Value);

        // Use the first value found, in order of precedence
        if (attrValues.TryGetValue(XNames.W.start, out string? startVal))
        {
            // Only one attribute is used. If start and hanging are both present, the result is the
            // start value alone.
            return ParseUniversalMeasure(startVal);
        }

        if (attrValues.TryGetValue(XNames.W.left, out string? leftVal))
        {
            return ParseUniversalMeasure(leftVal);
        }

        if (attrValues.TryGetValue(XNames.W.firstLine, out string? firstLineVal))
        {
            return ParseUniversalMeasure(firstLineVal);
        }

        if (attrValues.TryGetValue(XNames.W.hanging, out string? hangingVal))
        {
            // A hanging indent is returned negative, e.g. hanging="360" gives -360.
            return -ParseUniversalMeasure(hangingVal);
        }

        if (attrValues.TryGetValue(XNames.W.startChars, out string? startCharsVal))
        {
            // Character-based values are scaled by 6 per unit, e.g. startChars="200" gives 1200.
            return 6 * ParseUniversalMeasure(startCharsVal);
        }

        if (attrValues.TryGetValue(XNames.W.leftChars, out string? leftCharsVal))
        {
            return 6 * ParseUniversalMeasure(leftCharsVal);
        }

        if (attrValues.TryGetValue(XNames.W.firstLineChars, out string? firstLineCharsVal))
        {
            return 6 * ParseUniversalMeasure(firstLineCharsVal);
        }

        if (attrValues.TryGetValue(XNames.W.hangingChars, out string? hangingCharsVal))
        {
            return -6 * ParseUniversalMeasure(hangingCharsVal);
        }

        // An element with none of these attributes yields 0.
        return 0;
    }
}
