using System.Collections;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Utils;

/// <summary>
///     Used by comparers to obtain a subset of style properties.
/// </summary>
internal static class StylePropertiesFilter
{
    /// <summary>
    ///     Given two sets of style properties, it returns a sequence containing
    ///     those properties that:
    ///     <list type="bullet">
    ///         <item> are present in either of the two sets </item>
    ///         <item> should be the responsibility of the comparers to collect change markup </item>
    ///         <item> should not be checked if they are character styles </item>
    ///     </list>
    /// </summary>
    /// <param name="leftEffProps">The style properties from the left/original document.</param>
    /// <param name="rightEffProps">The style properties from the right/edited document.</param>
    /// <param name="configHelper">An instance of <see cref="DocxCompareConfigHelper" /> which will be used to check whether a property should be compared or not. </param>
    /// <param name="rightDirectProps">
    ///     For each of the returned properties, if
    ///     the element was resolved using <paramref name="rightEffProps" />
    ///     then: (a) the element should not be present in rightDirectProps
    ///     (i.e. it is an implicit change) and (b) the element should be
    ///     included with change markup.
    /// </param>
    internal static IEnumerable<StyleProperty> GetEffectivePreviousStyleProperties(
        DocxCompareConfigHelper configHelper,
        StylePropertiesContainer leftEffProps,
        StylePropertiesContainer rightEffProps,
        StylePropertiesContainer rightDirectProps
    )
    {
        var applyPreviousDirect = false;
        StyleProperty? leftStyleReference = null;
        StyleProperty? rightStyleReference = null;
        // A style reference is held back and sent after the loop, so at most one reference is
        // returned and it comes last.
        foreach (var (leftProp, rightProp) in StylePropertiesContainer.ZipProperties(
                     leftEffProps,
                     rightEffProps
                 ))
        {
            var masterProp = (leftProp ?? rightProp)
                .AssertNotNull();
            if (masterProp is StyleReference)
            {
                leftStyleReference = leftProp;
                rightStyleReference = rightProp;
                continue;
            }

            // When both colors count as auto, the right value is used so no color change is
            // marked; if the right side is missing, later branches handle it.
            if (masterProp is Color
                && IsColorAutoEquivalent(leftProp, rightProp)
                && rightProp != null)
                yield return rightProp;
            else if (!configHelper.ShouldShowStyleChangesForElement(masterProp))
            {
                if (rightProp == null)
                    continue;
                yield return rightProp;
            }
            else if (leftProp != null)
                yield return leftProp;
            else if (!rightDirectProps.Contains(rightProp))
                applyPreviousDirect = true;
        }

        var toSend = applyPreviousDirect
            ? leftStyleReference
            : rightStyleReference;
        if (toSend != null)
            yield return toSend;
    }

    /// <summary>
    ///     Colors can also be specified as "auto". If this is detected, the associated properties
    ///     will be considered the same.
    /// </summary>
    private static bool IsColorAutoEquivalent(StyleProperty? left, StyleProperty? right)
    {
        // A missing property or value counts as auto, so an absent color matches an explicit
        // "auto" or "000000".
        var leftColorVal = left?.Attribute(XNames.W.val)?.Value ?? "auto";
        var rightColorVal = right?.Attribute(XNames.W.val)?.Value ?? "auto";
        string[] autoEquivalentStrings = ["auto", "000000"];
        if (new[] { leftColorVal, rightColorVal }.AllIn(autoEquivalentStrings))
            // If both color values are 'auto', the colors are the same
            return true;
        return false;
    }
}
