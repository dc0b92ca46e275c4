/*
 * Builds an Aspose.Words document from a narrow HTML shape: a body of <p> elements holding <span>
 * text, optionally wrapped in <s> or <u>. Convert activates Aspose, parses the HTML and walks
 * body, paragraphs and runs through one DocumentBuilder that all helpers share. Underlined text is
 * written as a tracked insertion, and struck text is written and then removed as a tracked
 * deletion. Any other element makes the walk throw, so unsupported markup fails loudly instead of
 * being dropped.
 */
using Aspose.Words;
using System.Net;
using Lornetec.Aspose.Words;
using HtmlAgilityPack;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.CompareSelector.TextOnlyPreview;

/// <summary>
/// Hands a small, known subset of HTML through to Aspose.Words' editing API.
/// </summary>
public class HtmlToAsposeDocumentConverter
{
    /// <summary>
    /// Only one style applies at a time here, so a &lt;u&gt; nested in an &lt;s&gt; yields
    /// Underline alone rather than both.
    /// </summary>
    private enum TextStyle
    {
        None,
        Underline,
        Strikethrough,
    }

    private readonly WordsActivator _activator;

    public HtmlToAsposeDocumentConverter(WordsActivator activator)
    {
        _activator = activator;
    }

    public Document Convert(string html)
    {
        // Activation runs before any Aspose object is created, including the empty document
        // returned for blank input.
        _activator.Activate();

        var document = new Document(); 
        var builder = new DocumentBuilder(document);
        
        if (string.IsNullOrWhiteSpace(html))
        {
            return document;
        }
        
        var htmlDocument = new HtmlDocument();
        htmlDocument.LoadHtml(html);
        // SelectNodes returns null when nothing matches, hence the null-conditional before
        // FirstOrDefault.
        var body = htmlDocument.DocumentNode.SelectNodes("//body")?.FirstOrDefault();

        if (body == null)
        {
            return document;
        }
        
        WriteChildren(body, builder);
        
        return document;
    }

    /// <summary>
    /// Text, whitespace and comment nodes directly under body are skipped, and only element
    /// children must be &lt;p&gt;.
    /// </summary>
    private static void WriteChildren(HtmlNode node, DocumentBuilder builder)
    {
        bool first = true;
        
        foreach (var p in node.ChildNodes)
        {
            if (p.NodeType == HtmlNodeType.Element)
            {
                if (p.Name is not "p")
                {
                    throw new InvalidOperationException("Expected a <p>, found a <" + p.Name + ">");
                }
                
                // Writeln ends the previous paragraph, so three <p> elements give three Word
                // paragraphs with no trailing empty one.
                if (!first)
                {
                    builder.Writeln();
                }

                first = false;
                
                WriteParagraph(p, builder);
            }
        }
    }

    /// <summary>
    /// The style argument replaces the inherited one on each recursion, so formatting from outer
    /// &lt;s&gt;/&lt;u&gt; elements does not stack.
    /// </summary>
    private static void WriteParagraph(HtmlNode node, DocumentBuilder builder, TextStyle style = TextStyle.None)
    {
        foreach (var child in node.ChildNodes)
        {
            if (child.NodeType == HtmlNodeType.Element)
            {
                switch (child.Name)
                {
                    case "o:p":
                        // This is XML used by Microsoft Word, ignore it
                        break;
                    case "span":
                        WriteRun(child, builder, style);
                        break;
                    case "s":
                        WriteParagraph(child, builder, TextStyle.Strikethrough);
                        break;
                    case "u":
                        WriteParagraph(child, builder, TextStyle.Underline);
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected inline element <" + child.Name + "> in text-only preview");
                }
            }
        }
    }

    /// <summary>
    /// Only direct text children of the span are written, so elements nested inside a span are
    /// ignored, as is any span style or color.
    /// </summary>
    private static void WriteRun(HtmlNode node, DocumentBuilder builder, TextStyle style)
    {
        foreach (var child in node.ChildNodes)
        {
            if (child.NodeType == HtmlNodeType.Text)
            {
                // Entities are decoded, so "&amp;" becomes "&", and text that decodes to empty
                // produces no run.
                var text = System.Net.WebUtility.HtmlDecode(child.InnerText);

                if (!string.IsNullOrEmpty(text))
                {
                    AddRun(builder, text, style);
                }
            }
        }
    }

    private static void AddRun(DocumentBuilder builder, string text, TextStyle style)
    {
        var document = builder.Document;

        switch (style)
        {
            case TextStyle.None:
                builder.Write(text);
                break;
            // Wrapping the Write in revision tracking records the text as an insertion by "Unknown
            // Author" with the current local time.
            case TextStyle.Underline:
                document.StartTrackRevisions("Unknown Author", DateTime.Now);
                builder.Write(text);
                document.StopTrackRevisions();
                break;
            case TextStyle.Strikethrough:
                // The paragraph is captured before writing and falls back to the one after writing
                // if it was null; the run just written is taken to be that paragraph's last run.
                var paragraph = builder.CurrentParagraph;
                builder.Write(text);
                paragraph = paragraph ?? builder.CurrentParagraph;
                
                var run = paragraph?.Runs.LastOrDefault();
                if (run == null)
                    break;

                // The run exists untracked first, so removing it while tracking leaves it in the
                // document as a tracked deletion, which renders as struck text.
                document.StartTrackRevisions("Unknown Author", DateTime.Now);
                run.Remove();
                document.StopTrackRevisions();
                break;
            default:
                throw new InvalidCaseException(style);
        }
    }
}
