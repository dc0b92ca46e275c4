/*
 * Copies an Open XML SDK element tree into LINQ to XML and serializes it as outer or inner markup
 * without formatting. In ToXElement's recursion, AppendChildren walks children and AppendContent
 * attaches each new element, both checking a depth limit of 1000. NeedsRebuild is a separate check
 * for markup-compatibility nodes or listed characters in text-named descendants.
 */
using DocumentFormat.OpenXml;
using System.Xml;
using System.Xml.Linq;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>Rebuilds SDK elements as LINQ to XML trees.</summary>
internal static class SdkMarkup
{
    private const string MarkupCompatibilityNs =
        "http://schemas.openxmlformats.org/markup-compatibility/2006";

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string OuterXml(OpenXmlElement element) =>
        ToXElement(element).ToString(SaveOptions.DisableFormatting);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string InnerXml(OpenXmlElement element)
    {
        // Adding nodes that already have a parent copies them under the throwaway root, and each
        // node is serialized on its own, so the outer tag is left out.
        var wrapper = new XElement("root", ToXElement(element).Nodes());
        return string.Concat(wrapper.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool NeedsRebuild(OpenXmlElement element) =>
        element.Descendants().Any(n => n.NamespaceUri == MarkupCompatibilityNs)
        || element.Descendants().Where(n => n.LocalName.ToLowerInvariant().Contains("text"))
            .Any(IsUnsafeText);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool IsUnsafeText(OpenXmlElement node)
    {
        var text = node.InnerText ?? "";
        // Flags text that is not in NFC, or that contains a control character other than tab (so
        // CR and LF count), any surrogate (any non-BMP character such as an emoji), or a listed
        // code point.
        return text != text.Normalize(System.Text.NormalizationForm.FormC) || text.Any(ch =>
            (char.IsControl(ch) && ch != '\t') || ch is (>= '\uFFF0' and <= '\uFFFF') or
            (>= '\uD800' and <= '\uDFFF') or '\uFE00' or '\uFE01' or '\u2066' or '\u2067' or '\u2068'
            or '\u2069' or '\u200B' or '\u200C' or '\u200D');
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static XElement ToXElement(OpenXmlElement element)
    {
        var target = NewElement(element);
        // The result of AppendChildren is ignored, so after a failure the tree keeps only the
        // top-level children added before the failing branch.
        AppendChildren(target, element, 1, 1000);
        return target;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool AppendChildren(XElement target, OpenXmlElement source, int depth, int maxDepth)
    {
        if (depth > maxDepth) return false;
        if (source is not OpenXmlCompositeElement composite)
        {
            var text = source.InnerText ?? "";
            // Leaf text is rejected for a non-XML character, any surrogate or a non-NFC form.
            // Otherwise SetValue replaces the text NewElement already added, so that text appears
            // once.
            if (!text.All(System.Xml.XmlConvert.IsXmlChar) || text.Any(char.IsSurrogate) ||
                text != text.Normalize(System.Text.NormalizationForm.FormC)) return false;
            target.SetValue(text);
            return true;
        }
        foreach (var child in composite.ChildElements)
        {
            if (!AppendContent(target, child, depth + 1, maxDepth)) return false;
        }
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool AppendContent(XElement target, OpenXmlElement source, int depth, int maxDepth)
    {
        if (depth > maxDepth) return false;
        var child = NewElement(source);
        target.Add(child);
        // A failure removes this child, and the false makes each ancestor's AppendContent remove
        // its own element too. With root children A, B and C and a bad character under B, only A
        // remains.
        if (!AppendChildren(child, source, depth, maxDepth))
        {
            child.Remove();
            return false;
        }
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static XElement NewElement(OpenXmlElement source)
    {
        var element = new XElement(XName.Get(source.LocalName, source.NamespaceUri));
        foreach (var attr in source.GetAttributes())
        {
            // A namespaced attribute whose value contains NUL stops copying: the element is
            // returned with the attributes copied so far and no leaf text.
            if (!string.IsNullOrEmpty(attr.NamespaceUri) &&
                attr.Value.Contains('\0'))
                return element;
            SetIfPresent(element, XName.Get(attr.LocalName, attr.NamespaceUri), attr.Value);
        }
        if (source is OpenXmlLeafTextElement text) element.Add(text.Text);
        return element;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void SetIfPresent(XElement element, XName name, string? value)
    {
        if (value is not null) element.SetAttributeValue(name, value);
    }
}
