using System.Text;
using System.Xml;
using System.Xml.Linq;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

/// <summary>
/// Recovery for <c>w:t</c> elements whose content is run content (<c>w:r</c>/<c>w:p</c>/
/// <c>w:br</c>/<c>w:tab</c>/<c>w:sym</c>/<c>w:drawing</c>/…) carried as XML instead of
/// character text. The SDK surfaces such a <c>w:t</c> as an empty <see cref="Text"/> leaf
/// with the payload as child elements.
/// <para>
/// Word treats <c>w:t</c> as transparent to its element content. <see cref="Expand"/> performs
/// the equivalent recovery on the parsed model: the payload elements are hoisted into the
/// absorbing run, and a nested <c>w:p</c> is split into a paragraph boundary.
/// </para></summary>
internal static class NestedTextContent
{
    private static readonly XNamespace WordmlNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    private static bool IsRecoverableContent(XElement el)
    {
        if (el.Name.Namespace == WordmlNs)
        {
            switch (el.Name.LocalName)
            {
                case "br": case "cr": case "tab": case "sym": case "ptab": case "pict":
                case "noBreakHyphen": case "softHyphen": case "endnoteRef": case "drawing":
                case "fldChar": case "object": case "instrText": case "separator":
                case "delInstrText": case "footnoteReference": case "endnoteReference":
                case "footnoteRef": case "continuationSeparator": case "lastRenderedPageBreak":
                    return true;
            }
        }
        // Markup-compatibility AlternateContent is kept whole in any namespace, because its choice
        // and fallback branches must stay together.
        return el.Name.LocalName == "AlternateContent";
    }

    private static bool IsFormatting(XElement el)
        => el.Name.Namespace == WordmlNs &&
           el.Name.LocalName is "rPr" or "pPr" or "sectPr" or "tblPr" or "tblGrid"
               or "trPr" or "tcPr" or "tabs";

    /// <summary>
    /// Nested content shows as an empty character value with markup in the inner XML; a w:t with
    /// real text is never treated as nested.
    /// </summary>
    internal static bool HasNestedContent(Text text)
        => text.Text.Length == 0 && text.InnerXml.Contains('<');

    /// <summary>
    /// Expands <paramref name="paragraph"/> if it holds nested-XML text content, recovering the
    /// payload into the absorbing run and splitting nested paragraph ends into new paragraphs.
    /// Returns the replacement paragraphs (the input itself when nothing qualifies); an
    /// unexpandable payload is left untouched.
    /// </summary>
    internal static IReadOnlyList<Paragraph> Expand(
        Paragraph paragraph, List<Diagnostic> diagnostics, string? sourcePath)
    {
        // Only text whose nearest paragraph is this one counts, so a w:t inside a nested paragraph
        // (for example in a text box) is left to that paragraph's own expansion.
        if (!paragraph.Descendants<Text>().Any(text => HasNestedContent(text) &&
                IsInParagraph(text, paragraph)))
            return [paragraph];

        // Expand on a detached clone so the source paragraph stays untouched.
        Paragraph working;
        try { working = new Paragraph(paragraph.OuterXml); }
        catch (Exception e) when (e is ArgumentException or InvalidOperationException or XmlException) { return [paragraph]; }
        var paragraphs = new List<Paragraph> { working };

        // Snapshot the work list first: expanding one text member must not disturb detection
        // of the others.
        foreach (var text in working.Descendants<Text>().Where(text =>
            HasNestedContent(text) && IsInParagraph(text, working)).ToList())
        {
            // Only a w:t directly under a run can be hoisted; any other parent is skipped.
            if (text.Parent is not Run absorbingRun) continue;

            var grouped = ParseSegments(text.InnerXml);
            if (grouped is null) continue; // unexpandable → leave as-is

            var hostParagraph = absorbingRun.Ancestors<Paragraph>().First();
            // A run under a hyperlink or similar container cannot be split across paragraphs
            // without breaking that container, so its segments are flattened below.
            var splitHost = absorbingRun.Parent != hostParagraph; // hyperlink-nested
            var paragraphEnds = grouped.Count - 1;

            var elementCount = 0;
            foreach (var segment in grouped) elementCount += segment.Count;
            diagnostics.Add(new Diagnostic(
                "text-element-nested-content",
                DiagnosticSeverity.Info,
                $"A w:t carries {elementCount} run-content element(s) nested in it instead of text; they were laid out in the enclosing run" +
                (paragraphEnds > 0 && !splitHost ? $" and the paragraph was split at {paragraphEnds} nested paragraph end(s)" : "") +
                " (Word treats w:t as transparent to element content).",
                sourcePath));

            if (splitHost)
            {
                // A run nested in a hyperlink or similar does not split the paragraph: all
                // segments are merged into one.
                grouped = [grouped.SelectMany(leaves => leaves).ToList()];
            }

            // The first segment takes the text element's place inside the absorbing run.
            foreach (var leaf in grouped[0])
                absorbingRun.InsertBefore(leaf, text);
            // Siblings after the w:t and after the absorbing run are captured before the removal,
            // so they can be moved behind the last inserted segment when a split happens.
            var tail = text.ElementsAfter().ToList();
            var runTail = absorbingRun.ElementsAfter().ToList();
            text.Remove();

            // Each further segment continues in a new paragraph after the current one, carrying
            // copies of the host's paragraph properties and the absorbing run's properties.
            var currentHost = hostParagraph;
            for (var segment = 1; segment < grouped.Count; segment++)
            {
                var continuation = new Run();
                if (absorbingRun.RunProperties is { } runProperties)
                    continuation.Append(runProperties.CloneNode(deep: true));
                foreach (var leaf in grouped[segment])
                    continuation.Append(leaf);

                var newParagraph = new Paragraph();
                if (hostParagraph.ParagraphProperties is { } paragraphProperties)
                    newParagraph.Append(paragraphProperties.CloneNode(deep: true));
                newParagraph.Append(continuation);
                // Inserting after the current host rather than at the end keeps segments in order
                // and after paragraphs added by earlier text elements. With two nested ends, the
                // host is followed by two new paragraphs.
                paragraphs.Insert(paragraphs.IndexOf(currentHost) + 1, newParagraph);
                currentHost = newParagraph;
            }

            // When nothing was split, the tail stays in place after the inserted leaves, which is
            // already the right order.
            if (!ReferenceEquals(currentHost, hostParagraph))
            {
                // What followed the nested text moves into the last new run, what followed the
                // absorbing run into the last new paragraph.
                var tailRun = currentHost.Elements<Run>().Last();
                foreach (var element in tail)
                {
                    element.Remove();
                    tailRun.Append(element);
                }
                foreach (var element in runTail)
                {
                    element.Remove();
                    currentHost.Append(element);
                }

                // Only the last paragraph of the split keeps the section properties.
                foreach (var later in paragraphs.TakeWhile(p => !ReferenceEquals(p, currentHost)))
                    later.ParagraphProperties?.GetFirstChild<SectionProperties>()?.Remove();
            }
        }

        return paragraphs;
    }

    private static bool IsInParagraph(Text text, Paragraph paragraph)
        => ReferenceEquals(text.Ancestors<Paragraph>().FirstOrDefault(), paragraph);

    /// <summary>
    /// Parses the nested inner XML into run-content segments, one more than the number of
    /// nested paragraph ends, each holding OOXML children of a synthetic <c>w:r</c>.
    /// Returns null when the payload cannot be parsed.
    /// </summary>
    private static List<List<OpenXmlElement>>? ParseSegments(string innerXml)
    {
        XElement virtualRun;
        try
        {
            // Wrapping in a w:r with the w prefix declared lets a fragment that uses the prefix
            // without declaring it parse; a fragment that still fails to parse makes the payload
            // unexpandable.
            virtualRun = XElement.Parse($"<w:r xmlns:w=\"{"http://schemas.openxmlformats.org/wordprocessingml/2006/main"}\">{innerXml}</w:r>");
        }
        catch (XmlException) { return null; }

        var output = new List<StringBuilder> { new() };
        EmitContent(virtualRun, output, "t");

        // fail-safe: any segment that does not load as run content aborts
        var segments = new List<List<OpenXmlElement>>(output.Count);
        foreach (var builder in output)
        {
            try
            {
                // Each segment is reloaded through the SDK as a run, so content the SDK cannot
                // load aborts the whole payload rather than recovering part of it.
                var holder = new Run(
                    $"<w:r xmlns:w=\"{"http://schemas.openxmlformats.org/wordprocessingml/2006/main"}\">{builder}</w:r>");
                segments.Add(holder.ChildElements.Select(child => child.CloneNode(deep: true)).ToList());
            }
            catch (Exception e) when (e is ArgumentException or InvalidOperationException or XmlException) { return null; }
        }
        return segments;
    }

    private static void EmitContent(XElement element, List<StringBuilder> output, string targetLocalName)
    {
        foreach (var node in element.Nodes())
        {
            switch (node)
            {
                // Whitespace-only text between nested elements is dropped; other text is
                // re-wrapped in a w:t (or w:delText when it came from one) with space preserved,
                // and re-escaped through XText so markup characters stay literal.
                case XText xText when !string.IsNullOrWhiteSpace(xText.Value):
                    output[output.Count - 1]
                        .Append("<w:").Append(targetLocalName).Append(" xml:space=\"preserve\">")
                        .Append(new XText(xText.Value).ToString()).Append("</w:")
                        .Append(targetLocalName).Append('>');
                    break;
                // Run, paragraph and table properties inside the payload are discarded; the
                // recovered content takes the absorbing run's and host paragraph's properties
                // instead.
                case XElement child when IsFormatting(child):
                    break;
                // Nested w:t or w:delText is unwrapped and its text keeps the element name it came
                // from, so deleted text stays deleted text.
                case XElement child when child.Name.Namespace == WordmlNs &&
                        child.Name.LocalName is "t" or "delText":
                    EmitContent(child, output, child.Name.LocalName);
                    break;
                case XElement child when IsRecoverableContent(child):
                    output[output.Count - 1].Append(child.ToString(SaveOptions.DisableFormatting));
                    break;
                // A nested paragraph end closes the current segment after its content is emitted,
                // so n nested w:p elements yield n+1 segments; trailing content after the last w:p
                // lands in the final segment.
                case XElement child when child.Name.Namespace == WordmlNs && child.Name.LocalName == "p":
                    EmitContent(child, output, targetLocalName);
                    output.Add(new StringBuilder());
                    break;
                // Unknown wrappers such as a nested w:r are unwrapped and only their content is
                // kept.
                case XElement child:
                    EmitContent(child, output, targetLocalName);
                    break;
            }
        }
    }
}
