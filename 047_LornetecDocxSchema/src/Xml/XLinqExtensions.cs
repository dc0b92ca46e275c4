/*
 * Lifts the single-node axes of containers, elements and nodes to whole sequences, so a set of
 * results can be queried as one. Each axis method drops null entries of the source and joins the
 * per-item results in source order, lazily, so nothing runs until the result is enumerated.
 * InDocumentOrder sorts with the document-order comparer, and the two Remove methods copy their
 * source before detaching anything. The last group repeats the element and attribute axes over the
 * read-only interfaces.
 */
namespace Lornetec.Xml;

/// <summary>
/// Axis methods over sequences of nodes and elements.
/// </summary>
public static class XLinqExtensions
{
    /// <summary>
    /// Children of each container in turn: for [a, null, b] this yields a's child elements, then
    /// b's. The null entry is filtered out before SelectMany, so it is never dereferenced.
    /// </summary>
    public static IEnumerable<XElement> Elements<T>(this IEnumerable<T?> source) where T : XContainer =>
        source.Where(c => c != null).SelectMany(c => c!.Elements());

    public static IEnumerable<XElement> Elements<T>(this IEnumerable<T?> source, XName? name) where T : XContainer =>
        source.Where(c => c != null).SelectMany(c => c!.Elements(name));

    /// <summary>
    /// Descendants are collected per source item and never de-duplicated, so a source that holds
    /// both an element and one of its descendants yields the shared elements twice.
    /// </summary>
    public static IEnumerable<XElement> Descendants<T>(this IEnumerable<T?> source) where T : XContainer =>
        source.Where(c => c != null).SelectMany(c => c!.Descendants());

    public static IEnumerable<XElement> Descendants<T>(this IEnumerable<T?> source, XName? name) where T : XContainer =>
        source.Where(c => c != null).SelectMany(c => c!.Descendants(name));

    public static IEnumerable<XElement> DescendantsAndSelf(this IEnumerable<XElement?> source) =>
        source.Where(e => e != null).SelectMany(e => e!.DescendantsAndSelf());

    public static IEnumerable<XElement> DescendantsAndSelf(this IEnumerable<XElement?> source, XName? name) =>
        source.Where(e => e != null).SelectMany(e => e!.DescendantsAndSelf(name));

    public static IEnumerable<XNode> Nodes<T>(this IEnumerable<T?> source) where T : XContainer =>
        source.Where(c => c != null).SelectMany(c => c!.Nodes());

    public static IEnumerable<XNode> DescendantNodes<T>(this IEnumerable<T?> source) where T : XContainer =>
        source.Where(c => c != null).SelectMany(c => c!.DescendantNodes());

    /// <summary>
    /// An ancestor shared by several source nodes is yielded once for each of them.
    /// </summary>
    public static IEnumerable<XElement> Ancestors<T>(this IEnumerable<T?> source) where T : XNode =>
        source.Where(n => n != null).SelectMany(n => n!.Ancestors());

    public static IEnumerable<XElement> Ancestors<T>(this IEnumerable<T?> source, XName? name) where T : XNode =>
        source.Where(n => n != null).SelectMany(n => n!.Ancestors(name));

    public static IEnumerable<XElement> AncestorsAndSelf(this IEnumerable<XElement?> source) =>
        source.Where(e => e != null).SelectMany(e => e!.AncestorsAndSelf());

    public static IEnumerable<XAttribute> Attributes(this IEnumerable<XElement?> source) =>
        source.Where(e => e != null).SelectMany(e => e!.Attributes());

    public static IEnumerable<XAttribute> Attributes(this IEnumerable<XElement?> source, XName? name) =>
        source.Where(e => e != null).SelectMany(e => e!.Attributes(name));

    /// <summary>
    /// Nodes from different trees make enumeration throw, and a null entry sorts first. The cast
    /// makes XNode the key type, so the one comparer serves any T. OrderBy is stable, so equal
    /// nodes keep their source order.
    /// </summary>
    public static IEnumerable<T> InDocumentOrder<T>(this IEnumerable<T> source) where T : XNode =>
        source.OrderBy(n => (XNode)n, XNode.DocumentOrderComparer);

    /// <summary>
    /// Removes every node of the sequence from its parent (the sequence is copied first).
    /// </summary>
    public static void Remove<T>(this IEnumerable<T?> source) where T : XNode
    {
        // Copying with ToList first matters when the source is a lazy axis over the same tree,
        // since detaching a node mid-walk could change what the walk visits. Null entries and
        // nodes with no parent at that moment are skipped.
        foreach (var n in source.ToList())
            if (n?.Parent != null || n?._parent != null) n.Remove();
    }

    public static void Remove(this IEnumerable<XAttribute?> source)
    {
        // Same copy-then-remove order for attributes; null entries and attributes with no parent
        // are skipped.
        foreach (var a in source.ToList())
            if (a?._parent != null) a.Remove();
    }

    // Read-only views

    public static IEnumerable<IReadOnlyXElement> Elements(this IEnumerable<IReadOnlyXContainer?> source) =>
        source.Where(c => c != null).SelectMany(c => c!.Elements());

    /// <summary>
    /// The read-only overloads mirror the ones above over IReadOnlyXContainer and
    /// IReadOnlyXElement, with the same null skipping and source-order joining.
    /// </summary>
    public static IEnumerable<IReadOnlyXElement> Elements(this IEnumerable<IReadOnlyXContainer?> source, XName? name) =>
        source.Where(c => c != null).SelectMany(c => c!.Elements(name));

    public static IEnumerable<IReadOnlyXElement> Descendants(this IEnumerable<IReadOnlyXContainer?> source) =>
        source.Where(c => c != null).SelectMany(c => c!.Descendants());

    public static IEnumerable<IReadOnlyXElement> Descendants(this IEnumerable<IReadOnlyXContainer?> source, XName? name) =>
        source.Where(c => c != null).SelectMany(c => c!.Descendants(name));

    public static IEnumerable<IReadOnlyXElement> DescendantsAndSelf(this IEnumerable<IReadOnlyXElement?> source) =>
        source.Where(e => e != null).SelectMany(e => e!.DescendantsAndSelf());

    public static IEnumerable<IReadOnlyXElement> DescendantsAndSelf(this IEnumerable<IReadOnlyXElement?> source, XName? name) =>
        source.Where(e => e != null).SelectMany(e => e!.DescendantsAndSelf(name));

    public static IEnumerable<IReadOnlyXAttribute> Attributes(this IEnumerable<IReadOnlyXElement?> source) =>
        source.Where(e => e != null).SelectMany(e => e!.Attributes());

    public static IEnumerable<IReadOnlyXAttribute> Attributes(this IEnumerable<IReadOnlyXElement?> source, XName? name) =>
        source.Where(e => e != null).SelectMany(e => e!.Attributes(name));
}
