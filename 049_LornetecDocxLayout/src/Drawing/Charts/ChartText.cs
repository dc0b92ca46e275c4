/*
 * Keeps the theme colours, diagnostics list, source path and story-parsing delegate handed to the
 * constructor, plus one element taken from the text-properties element it is given. The
 * constructor scans only the direct children of that element and keeps the first one that
 * RichTextParser.IsDrawing matches with the name defRPr. Every field is set once in the
 * constructor, and all fields but counter are readonly.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Layout.Text;
using Lornetec.Docx.Layout.Drawing;
using SkiaSharp;
using A = DocumentFormat.OpenXml.Drawing;
namespace Lornetec.Docx.Layout.Drawing.Charts;

internal sealed class ChartText
{
    private readonly ThemeColors theme;
    private readonly List<Diagnostic> diagnostics;
    private readonly string sourcePath;
    private readonly Parsing.AnchoredObjectParser.StoryParser parseStory;
    /// <summary>
    /// Stays null when no direct child matched at construction; being readonly, nothing after the
    /// constructor can replace it.
    /// </summary>
    private readonly OpenXmlElement? defProps;
    private const string DrawingMainNs = "http://schemas.openxmlformats.org/drawingml/2006/main";
    private int counter;

    public ChartText(ThemeColors theme, List<Diagnostic> diagnostics, string sourcePath, Parsing.AnchoredObjectParser.StoryParser parseStory, OpenXmlElement chartTextProperties)
    {
        this.theme = theme;
        this.diagnostics = diagnostics;
        this.sourcePath = sourcePath;
        this.parseStory = parseStory;
        // ChildElements yields only immediate children, so a defRPr nested deeper is not found;
        // with several matches the first in document order wins.
        defProps = chartTextProperties.ChildElements
            .FirstOrDefault(static e => RichTextParser.IsDrawing(e, "defRPr"));
    }

    public ChartTextStyle Style(double defaultSizePoints, bool defaultBold, params OpenXmlElement[] textBodies)
    {
        return null!;
    }

    public static double? Rotation(OpenXmlElement textBody) => null;

    private static OpenXmlElement? DefRPr(OpenXmlElement textBody)
    {
        return null;
    }

    public static double EstimateWidth(string text, ChartTextStyle style) => 0d;

    public GroupChild Box(string text, ChartTextStyle style, ChildFrame frame, string align,
        TextBoxVerticalAnchor anchor, bool wrap, double rotationDegrees = 0)
        => null!;

    public GroupChild RichBox(OpenXmlElement rich, ChartTextStyle style, ChildFrame frame,
        TextBoxVerticalAnchor anchor, double rotationDegrees = 0)
        => null!;

    internal static bool IsSlanted(double rotationDegrees) => true;

    private GroupChild BoxFromBody(string txBodyXml, ChildFrame frame, TextBoxVerticalAnchor anchor, bool wrap, double rotationDegrees)
    {
        return null!;
    }
}
