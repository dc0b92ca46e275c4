using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Utils;

/// <summary>
///     Creates <see cref="XElement" />s for styling properties.
/// </summary>
internal static class StyleBuilder
{
    /// <summary>
    ///     Merges two <see cref="XElement" />s representing styling properties.
    /// </summary>
    /// <remarks>
    ///     Note that <paramref name="newProperties" /> are applied over
    ///     the <paramref name="baseProperties" />.
    /// </remarks>
    /// <param name="baseProperties">These elements will be included in the merge.</param>
    /// <param name="newProperties">
    ///     These elements will always win out against identical property elements in the
    ///     <paramref name="baseProperties" />.
    /// </param>
    public static XElement MergeStyles(
        IReadOnlyXElement baseProperties,
        IReadOnlyXElement newProperties
    )
    {
        // Only paragraph and run properties are supported; the schema type chosen below fixes the
        // child order required for each.
        Assert.That(baseProperties.Name.IsAnyOf(XNames.W.pPr, XNames.W.rPr));
        Assert.That(baseProperties.Name == newProperties.Name);
        var complexTypeReference = baseProperties.Name == XNames.W.pPr
            ? XNames.W.CT_PPrBase
            : XNames.W.CT_RPrOriginal;
        return MergeProperties(baseProperties, newProperties, complexTypeReference);
    }

    private static XElement MergeProperties(
        IReadOnlyXContainer baseProperties,
        IReadOnlyXElement newProperties,
        ComplexTypeReference complexTypeReference
    )
    {
        // Attributes come from newProperties; only the children are rebuilt.
        var newStyle = newProperties.CloneWithoutChildren();
        // Names are unioned so that properties present on only one side are kept, then sorted into
        // schema order, because children out of order make the XML invalid.
        foreach (var property in baseProperties.Elements().Select(e => e.Name)
                     .Union(newProperties.Elements().Select(e => e.Name))
                     .OrderByWmlOrdering(complexTypeReference))
        {
            // newProperties can only be either:
            // 1. newProperties overrides base
            // 2. newProperties adds to base
            var oldStyleProperty = baseProperties.Element(property);
            var newStyleProperty = newProperties.Element(property);
            // The name came from one of the two sets, so when the new side lacks it the base side
            // has it.
            if (newStyleProperty == null)
                newStyle.Add(oldStyleProperty);
            else
                newStyle.Add(newStyleProperty);
        }

        return newStyle;
    }
}
