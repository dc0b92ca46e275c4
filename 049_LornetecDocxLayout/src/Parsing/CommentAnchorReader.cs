using System.Globalization;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Classification and reading of comment anchor markup (ECMA-376 §17.13.4).
/// Detection keys on element name rather than namespace, so anchors in the
/// strict namespace are recognised too.
/// </summary>
internal static class CommentAnchorReader
{
    /// <summary>A comment anchor element, or <see langword="null"/> for any other element (§17.13.4.2).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static CommentAnchorKind? KindOf(OpenXmlElement element) => element.LocalName switch
    {
        "commentRangeStart" => CommentAnchorKind.Start,
        "commentRangeEnd" => CommentAnchorKind.End,
        "commentReference" => CommentAnchorKind.Reference,
        _ => null,
    };

    /// <summary>Read <paramref name="element"/> as an anchor of a comment (§17.13.4.2).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static CommentAnchor? Read(OpenXmlElement element, RevisionContext? revision, string sourcePath)
        => KindOf(element) is { } kind && IdOf(element) is { } id
            ? new(kind, id, new(sourcePath, Element: element.LocalName, XPath: element.XPath(), OuterXml: element.OuterXml), revision)
            : null;

    /// <summary>The normalised <c>id</c> of <paramref name="element"/>, or <see langword="null"/> when absent or not a number.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string? IdOf(OpenXmlElement element)
    {
        // Matched by local name in any namespace; only the first id attribute is read, and an
        // empty value normalises to null.
        foreach (var attribute in element.GetAttributes())
            if (attribute.LocalName == "id")
                return NormaliseId(attribute.Value ?? "");
        return null;
    }

    /// <summary>An <c>ST_DecimalNumber</c> id in canonical decimal form, or <see langword="null"/> when it is not a number.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string? NormaliseId(string raw)
        => int.TryParse(raw.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var id)
            ? id.ToString(CultureInfo.InvariantCulture)
            : null;
}
