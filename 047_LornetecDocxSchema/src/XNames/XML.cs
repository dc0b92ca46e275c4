/*
 * Holds names in the reserved xml namespace and builds xml:space="preserve" attributes.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using JetBrains.Annotations;

namespace Lornetec.Docx.Schema.XNames;

public static class XML
{
    // ReSharper disable once InconsistentNaming
    static readonly XNamespace nsXml = XNamespace.Xml;
    public static readonly XName @base = nsXml + nameof(@base);
    public static readonly XName id = nsXml + nameof(id);
    public static readonly XName lang = nsXml + nameof(lang);
    public static readonly XName space = nsXml + nameof(space);

    [UsedImplicitly]
    [Pure]
    public static XAttribute PreserveWhitespaceAttr() => new(@space, "preserve");

    /// <summary>
    /// Yields the attribute for null, empty or edge-whitespace text such as " a"; text such as "a
    /// b" yields null. The short-circuit makes text! non-null.
    /// </summary>
    [Pure]
    public static XAttribute? PreserveWhitespaceAttr(string? text) =>
        text.IsNullOrEmpty() || char.IsWhiteSpace(text![0]) || char.IsWhiteSpace(text[^1]) ?
            PreserveWhitespaceAttr() : null;
}
