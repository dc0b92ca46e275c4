using Lornetec.Xml;
using JetBrains.Annotations;

namespace Lornetec.Docx.Schema.Extensions;

[PublicAPI]
public static class XNameExtensions
{
    /// <summary>
    /// Orders names by (WML) schema order. 
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The order is ambiguous (i.e. not all children have unique order).
    /// </exception>
    public static IEnumerable<XName> OrderByWmlOrdering(
        this IEnumerable<XName> names,
        ComplexTypeReference complexTypeRef
    )
    {
        var orderedChildren = DocxSchemaSet.Instance.GetOrderedChildren(complexTypeRef);

        // Runs at call time, because the method is not an iterator, and covers every child of the
        // type, including ones absent from names.
        if (!orderedChildren.Values.All(static c => c.HasUniqueOrder))
        {
            throw new InvalidOperationException(
                $"not all children of {complexTypeRef.LocalName} have a unique order"
            );
        }

        // OrderBy is deferred and stable. Lookups happen only on enumeration.
        return names.OrderBy(n => orderedChildren[n].Index);
    }
}
