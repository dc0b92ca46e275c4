namespace Lornetec.Xml;

/// <summary>
/// Text forms of an element for logs, messages and hashing.
/// </summary>
public static class XElementFormatting
{
    /// <summary>
    /// The element as indented XML text (no XML declaration), the same as ToString() with
    /// <see cref="SaveOptions.None"/>; equal trees give equal text.
    /// </summary>
    public static string ToFormattedXml(this IReadOnlyXElement element) => element.ToString(SaveOptions.None);
}
