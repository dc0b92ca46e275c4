/*
 * Turns one laid-out page into an SVG document, optionally wrapped in a minimal HTML page, by
 * writing elements through an XmlWriter. The public entry points create a PageWriter, which walks
 * the page frame and writes its elements in a fixed paint order, so each later element covers the
 * earlier ones. The PageWriter keeps per-instance state: a growing counter for clipPath ids,
 * prefixed so several pages can share one document, the page's comment highlights grouped by line,
 * and cached clip references for the comment layer and each balloon. Colors become #RRGGBB
 * strings, and coordinates and lengths are formatted through Px.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;
using static Lornetec.Docx.Rendering.Html.SvgNumber;

namespace Lornetec.Docx.Rendering.Html;

/// <summary>
/// Single-page visual HTML renderer. Projects one fixed-size laid-out
/// page into an HTML or SVG document with <c>px</c> coordinates matching the layout
/// engine's 1px = 1/96in pixel model.
/// </summary>
public sealed class HtmlRenderer
{
    /// <summary>CSS applied to the rendered SVG document.</summary>
    private static readonly string SvgCss =
        "svg{display:block}" +
        "text,.reading-order-layer{font-synthesis:none}" +
        ".visual-layer{pointer-events:none;user-select:none;-webkit-user-select:none}" +
        ".reading-order-layer{user-select:text;-webkit-user-select:text}" +
        ".reading-order-run{fill:transparent;stroke:none;cursor:text;pointer-events:all}" +
        ".reading-order-layer ::selection{background:rgba(51,103,209,.35);fill:transparent}";

    // CSS class for a Run highlight mark.
    public const string HighlightClass = "highlight";

    /// <summary>CSS block of the <see cref="RenderPageSvg(PageFrame, string)"/> SVG document.</summary>
    public static string SvgLayerCss => SvgCss;

    /// <summary>
    /// The stream from File.Create goes to the Stream overload, whose writer is created with
    /// CloseOutput, so the file is closed when that writer is disposed.
    /// </summary>
    public void RenderPage(PageFrame page, string outputPath) =>
        RenderPage(page, File.Create(outputPath));

    /// <summary>
    /// The writer owns the stream: CloseOutput is true, so the stream is closed when this method
    /// returns and cannot be used by the caller afterwards.
    /// </summary>
    public void RenderPage(PageFrame page, Stream output)
    {
        // UTF8Encoding(false) writes no byte-order mark, and with Indent off no whitespace is
        // added between elements.
        var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false, CloseOutput = true };
        using var writer = XmlWriter.Create(output, settings);
        new PageWriter(writer).Write(page);
        writer.Flush();
    }

    /// <summary>
    /// Renders the visual layer of a laid-out page to a self-contained SVG 1.1
    /// document sized to the page (in CSS pixels). <paramref name="idPrefix"/> must
    /// be unique per page when several pages share one document, so clip ids stay unique.
    /// </summary>
    public static string RenderPageSvg(PageFrame page, string idPrefix = "") =>
        RenderPageSvg(page, idPrefix, RenderDiagnostics.Empty);

    /// <summary>
    /// <see cref="RenderPageSvg(PageFrame, string)"/> with diagnostics: each
    /// rendered image references its content-hash key.
    /// </summary>
    internal static string RenderPageSvg(PageFrame page, string idPrefix, RenderDiagnostics diagnostics)
    {
        // CloseOutput false leaves the StringWriter open after the XmlWriter is disposed, so its
        // text can still be read afterwards.
        var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false, CloseOutput = false };
        using var sink = new StringWriter(CultureInfo.InvariantCulture);
        // The inner using block disposes the XmlWriter before ToString runs, so every element end
        // has reached the string by then.
        using (var writer = XmlWriter.Create(sink, settings))
        {
            // WriteSvg emits only the svg element, without the doctype and HTML wrapper that Write
            // adds.
            new PageWriter(writer, idPrefix, diagnostics).WriteSvg(page);
            writer.Flush();
        }
        return sink.ToString();
    }

    /// <summary>
    /// One instance serves one render; its clip id counter and clip caches last as long as the
    /// instance, so ids stay unique within everything it writes.
    /// </summary>
    private sealed class PageWriter
    {
        private readonly XmlWriter writer;
        private readonly string idPrefix;
        private readonly RenderDiagnostics diagnostics;
        /// <summary>
        /// Appended to each clipPath id and only ever incremented, so each Clip call gets a fresh
        /// id: clip-0, then clip-1, and so on.
        /// </summary>
        private int nextId;

        /// <summary>
        /// The page's comment range highlights bucketed per line, so each line
        /// draws its own highlights under its text.
        /// </summary>
        private IReadOnlyDictionary<LineFrame, List<CommentRangeHighlight>>? commentHighlights;
        /// <summary>
        /// Clip reference for the page rectangle, written the first time comment markup is drawn
        /// and reused after that.
        /// </summary>
        private string? commentPageClip;
        /// <summary>
        /// One clip reference per balloon, so a balloon drawn a second time reuses its clipPath
        /// instead of writing another.
        /// </summary>
        private readonly Dictionary<CommentBalloonFrame, string> commentTextClips = new();
        private const string CommentPanelFill = "#F2F2F2";

        /// <summary>
        /// A null diagnostics argument becomes RenderDiagnostics.Empty, so later calls to ImageKey
        /// never see null.
        /// </summary>
        public PageWriter(XmlWriter writer, string idPrefix = "", RenderDiagnostics? diagnostics = null)
        {
            this.writer = writer;
            this.idPrefix = idPrefix;
            this.diagnostics = diagnostics ?? RenderDiagnostics.Empty;
        }

        /// <summary>
        /// The HTML wrapper is a doctype, an html element, a head holding only a utf-8 charset
        /// meta, and a body holding the SVG; the two closing calls end body and then html.
        /// </summary>
        public void Write(PageFrame page)
        {
            writer.WriteDocType("html", null, null, null);
            writer.WriteStartElement("html");
            writer.WriteStartElement("head");
            writer.WriteStartElement("meta");
            writer.WriteAttributeString("charset", "utf-8");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("body");
            WriteSvg(page);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// The viewBox starts at the page rectangle's origin and has the page size, so layout
        /// coordinates are written unchanged and map one to one onto the px width and height.
        /// </summary>
        public void WriteSvg(PageFrame page)
        {
            writer.WriteStartElement("svg", "http://www.w3.org/2000/svg");
            writer.WriteAttributeString("version", "1.1");
            writer.WriteAttributeString("width", Px(page.Rect.Width));
            writer.WriteAttributeString("height", Px(page.Rect.Height));
            writer.WriteAttributeString("viewBox", Px(page.Rect.X) + " " + Px(page.Rect.Y) + " " + Px(page.Rect.Width) + " " + Px(page.Rect.Height));
            writer.WriteStartElement("style");
            // The CSS is embedded in the document itself, so the visual-layer rule that turns off
            // pointer events and selection travels with the SVG.
            writer.WriteString(SvgLayerCss);
            writer.WriteEndElement();
            writer.WriteStartElement("g");
            writer.WriteAttributeString("class", "visual-layer");
            PageLayers(page);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        // Page layers bottom-up: borders, floating objects behind the text, table
        // fills, text, table borders, floating objects in front, margin marks and
        // the comment markup last.
        private void PageLayers(PageFrame page)
        {
            // Highlights are grouped by their line before anything is drawn, so Line can look up
            // its own list; without comment markup the dictionary stays null and Line draws no
            // highlights.
            commentHighlights = page.CommentMarkup?.Highlights
                .GroupBy(highlight => highlight.Line)
                .ToDictionary(group => group.Key, group => group.ToList());
            foreach (var border in page.PageBorders)
                PageBorder(border);
            FloatingObjects(page, page.FloatingStory, FloatingLayer.BehindText);
            // Inline tables and the non-null tables of floating table items are collected once,
            // because the list is walked twice: fills before the text and borders after it.
            var tables = page.Tables
                .Concat(page.FloatingTables.Where(item => item.Table != null).Select(item => item.Table!))
                .ToList();
            foreach (var table in tables)
                TableBackground(table);
            // Body text is written after the table fills, so cell and row shading lies under the
            // text.
            Blocks(page.Blocks);
            foreach (var zone in page.MathZones)
                MathZone(zone);
            foreach (var table in tables)
                TableBorders(table);
            FloatingObjects(page, page.FloatingStory, FloatingLayer.InFront);
            LineNumbers(page.LineNumbers);
            RevisionBars(page.RevisionBars);
            ColumnSeparators(page.ColumnSeparators);
            // Comment markup comes after every other layer, so brackets, connectors and balloons
            // cover page content.
            if (page.CommentMarkup != null)
                CommentMarkupPage(page, page.CommentMarkup);
        }

        // Comment markup page pass: brackets and connectors, then the balloon panels on top.
        private void CommentMarkupPage(PageFrame page, CommentMarkup markup)
        {
            // ??= writes the page clipPath only once per PageWriter; the clipPath element is
            // written here, inside the current layer, and is not painted itself.
            commentPageClip ??= Clip(page.Rect);
            writer.WriteStartElement("g");
            writer.WriteAttributeString("class", "comment-balloons");
            // Clipping the whole comment group to the page rectangle cuts off any bracket,
            // connector or balloon that extends past the page edges.
            writer.WriteAttributeString("clip-path", commentPageClip);
            // Brackets and connectors are written before the balloons, so the opaque panels cover
            // whatever runs underneath them.
            CommentBrackets(markup, 1);
            CommentConnectors(markup);
            foreach (var balloon in page.CommentBalloons)
                CommentBalloon(balloon, 1);
            writer.WriteEndElement();
        }

        // One bracket per commented range: top edge, left side, bottom edge.
        private void CommentBrackets(CommentMarkup markup, double scale)
        {
            foreach (var bracket in markup.Brackets)
            {
                var rect = bracket.Rect;
                writer.WriteStartElement("path");
                writer.WriteAttributeString("fill", "none");
                writer.WriteAttributeString("stroke", Css(bracket.Color));
                writer.WriteAttributeString("stroke-width", Px(bracket.Stroke * scale));
                // The path runs from the top-right corner left along the top, down the left side
                // and right along the bottom, leaving the right side open; for X 10, Y 20, Width
                // 5, Height 30 the corners are (15,20), (10,20), (10,50), (15,50).
                writer.WriteAttributeString("d", "M" + Px(Right(rect)) + " " + Px(rect.Y) + "H" + Px(rect.X) + "V" + Px(Bottom(rect)) + "H" + Px(Right(rect)));
                writer.WriteEndElement();
            }
        }

        // One 1px solid connector line per comment chain.
        private void CommentConnectors(CommentMarkup markup)
        {
            // Only the top edge of the connector rect is used: a horizontal line from X to X plus
            // Width at Y, so the rect's height has no effect.
            foreach (var connector in markup.Connectors)
                this.Rule(connector.Rect.X, connector.Rect.Y, connector.Rect.X + connector.Rect.Width, connector.Rect.Y, 1, Css(connector.Color));
        }

        // One comment balloon panel: an opaque fill rect with the balloon text
        // clipped to the panel less its text inset.
        private void CommentBalloon(CommentBalloonFrame balloon, double scale)
        {
            double inset = balloon.TextInset * scale;
            // The text clip is computed once per balloon and then taken from the cache.
            if (!commentTextClips.TryGetValue(balloon, out var textClip))
            {
                // The text clip is the panel shrunk by the inset on every side; a 200x100 panel
                // with inset 6 clips to 188x88, starting 6px in from its top-left corner.
                textClip = this.Clip(new LayoutRect(balloon.Rect.X + inset, balloon.Rect.Y + inset, balloon.Rect.Width - 2 * inset, balloon.Rect.Height - 2 * inset));
                commentTextClips[balloon] = textClip;
            }
            // The panel fill is written before the clipped text group, so the text sits on top of
            // the panel.
            this.Rect(balloon.Rect, CommentPanelFill);
            writer.WriteStartElement("g");
            writer.WriteAttributeString("clip-path", textClip);
            // Balloon blocks go through the same Blocks and Line path as body text, so
            // decorations, highlights, runs and leaders are drawn the same way.
            this.Blocks(balloon.Blocks);
            writer.WriteEndElement();
        }

        /// <summary>
        /// rx and ry both take the radius; every call in this writer passes 0, which gives square
        /// corners. The class attribute is written only when one is given.
        /// </summary>
        private void RoundRect(LayoutRect bounds, double radius, string fill, string stroke, double strokeWidth, string? cssClass)
        {
            writer.WriteStartElement("rect");
            writer.WriteAttributeString("x", Px(bounds.X));
            writer.WriteAttributeString("y", Px(bounds.Y));
            writer.WriteAttributeString("width", Px(bounds.Width));
            writer.WriteAttributeString("height", Px(bounds.Height));
            writer.WriteAttributeString("rx", Px(radius));
            writer.WriteAttributeString("ry", Px(radius));
            writer.WriteAttributeString("fill", fill);
            writer.WriteAttributeString("stroke", stroke);
            writer.WriteAttributeString("stroke-width", Px(strokeWidth));
            if (cssClass != null)
                writer.WriteAttributeString("class", cssClass);
            writer.WriteEndElement();
        }


        /// <summary>
        /// Each block's decoration boxes are written before its lines, so those boxes sit behind
        /// that block's text.
        /// </summary>
        private void Blocks(IEnumerable<BlockFrame> blocks)
        {
            foreach (var block in blocks)
            {
                this.Decorations(block);
                foreach (var line in block.Lines)
                    this.Line(line);
            }
        }

        private void Decorations(BlockFrame block)
        {
            foreach (var box in block.Decorations)
            {
                writer.WriteStartElement("rect");
                writer.WriteAttributeString("x", Px(box.Bounds.X));
                writer.WriteAttributeString("y", Px(box.Bounds.Y));
                writer.WriteAttributeString("width", Px(box.Bounds.Width));
                writer.WriteAttributeString("height", Px(box.Bounds.Height));
                if (box.FillColor != null)
                {
                    writer.WriteAttributeString("fill", Css(box.FillColor.Value));
                    // FillOpacity is given in hundred-thousandths: 50000 becomes 0.5.
                    if (box.FillOpacity != null)
                        writer.WriteAttributeString("fill-opacity", (box.FillOpacity.Value / 100_000d).ToString(CultureInfo.InvariantCulture));
                }
                else
                    writer.WriteAttributeString("fill", "none");

                // A stroke is written only when all four border colors are set and equal and all
                // four widths are equal and positive; any mismatch, such as a box with only a
                // bottom border, leaves the box without an outline.
                string? stroke = null;
                if (box.TopBorderColor != null && box.TopBorderColor == box.BottomBorderColor && box.TopBorderColor == box.LeftBorderColor && box.TopBorderColor == box.RightBorderColor)
                    stroke = Css(box.TopBorderColor.Value);
                if (stroke != null && box.TopBorderWidth > 0 && box.TopBorderWidth == box.BottomBorderWidth && box.TopBorderWidth == box.LeftBorderWidth && box.TopBorderWidth == box.RightBorderWidth)
                {
                    writer.WriteAttributeString("stroke", stroke);
                    writer.WriteAttributeString("stroke-width", Px(box.TopBorderWidth));
                }

                writer.WriteEndElement();
            }
        }

        // One line: its comment highlights first, then each run, then the leaders.
        private void Line(LineFrame line)
        {
            // Lines with no bucket, and pages without comment markup, draw no highlights; each
            // highlight rect uses its color for both fill and stroke, with a stroke width of zero.
            if (commentHighlights != null && commentHighlights.TryGetValue(line, out var highlights))
                foreach (var highlight in highlights)
                    this.RoundRect(highlight.Box, 0, CssHex(highlight.Fill.Hex), CssHex(highlight.Fill.Hex), 0, HighlightClass);
            foreach (var run in line.Runs)
                this.Text(line, run);
            this.Leaders(line);
        }

        private void MathZone(MathZoneFrame zone)
        {
            // Glyphs that share typeface, size and color go into one group element carrying those
            // attributes, and each glyph becomes a text element at its baseline; a null typeface
            // falls back to serif.
            foreach (var group in zone.Glyphs.GroupBy(glyph => (glyph.Typeface, glyph.Size, glyph.Color)))
            {
                writer.WriteStartElement("g");
                writer.WriteAttributeString("font-family", group.Key.Typeface?.FamilyName ?? "serif");
                writer.WriteAttributeString("font-size", Px(group.Key.Size));
                writer.WriteAttributeString("fill", Css(group.Key.Color));
                foreach (var glyph in group)
                {
                    writer.WriteStartElement("text");
                    writer.WriteAttributeString("x", Px(glyph.Baseline.X));
                    writer.WriteAttributeString("y", Px(glyph.Baseline.Y));
                    writer.WriteString(glyph.Text);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        private void Text(LineFrame line, RunFrame run)
        {
            // The backing rects are written before the text element so they lie under it, in this
            // order: highlight, then run fill, then stroke box.
            if (run.HasHighlight)
                this.RoundRect(run.HighlightBounds, 0, run.HighlightFill!.Hex, run.HighlightFill!.Hex, 0, HighlightClass);
            if (run.FillColor != null)
                this.RoundRect(run.FillBounds, 0, Css(run.FillColor.Value), Css(run.FillColor.Value), 0, null);
            if (run.HasStroke)
                this.RoundRect(run.StrokeBounds, 0, Css(run.StrokeFill!.Value), Css(run.StrokeFill!.Value), 0, null);

            writer.WriteStartElement("text");
            writer.WriteAttributeString("x", Px(run.Baseline.X));
            writer.WriteAttributeString("y", Px(run.Baseline.Y));
            writer.WriteAttributeString("font-family", run.Style.FontFamilyName ?? "serif");
            writer.WriteAttributeString("font-size", Px(run.Size));
            var effectInk = TextEffectInkAttributes(run.Style);
            // Text paint is the effect text fill if present, else the stroke fill when the run has
            // a stroke, else the style color; for example, a stroked run without an effect fill is
            // painted in StrokeFill.
            ColorRgb? textPaint = run.EffectTextFill ?? (run.HasStroke ? run.StrokeFill : run.Style.Color);
            // Skipped when the style has a TextFill, because the effect ink attributes add a fill
            // from it and an XML element cannot carry the same attribute twice.
            if (textPaint != null && run.Style.TextFill == null)
                writer.WriteAttributeString("fill", Css(textPaint.Value));
            if (run.Style.Bold)
                writer.WriteAttributeString("font-weight", "bold");
            if (run.Style.Italic)
                writer.WriteAttributeString("font-style", "italic");
            if (run.Spacing != 0)
                writer.WriteAttributeString("letter-spacing", Px(run.Spacing));
            switch (run.TextEffect)
            {
                case TextEffectKind.Clockwise:
                    // Clockwise runs are rotated by Angle degrees about their own baseline origin.
                    writer.WriteAttributeString("transform", FormattableString.Invariant($"rotate({run.Angle} {Px(run.Baseline.X)} {Px(run.Baseline.Y)})"));
                    break;
                case TextEffectKind.Underline:
                    // This and the underline from the effect ink can both add text-decoration, so
                    // it is written here only when the effect ink does not add it.
                    if (run.Style.UnderlineStyle == null)
                        writer.WriteAttributeString("text-decoration", "underline");
                    break;
            }
            // The effect ink attributes are written last on the text element, after its paint,
            // weight, style, spacing and effect attributes.
            if (effectInk.Count > 0)
                foreach ((string name, string value) in effectInk)
                    writer.WriteAttributeString(name, value);
            writer.WriteString(run.Text);
            writer.WriteEndElement();
        }

        // Text effect ink of a run as SVG attributes the text element inherits:
        // the effect's text fill and its underline.
        private static List<(string Name, string Value)> TextEffectInkAttributes(RunProperties style)
        {
            // The list is empty when the style has neither a TextFill nor an underline style, and
            // then Text adds nothing from it.
            var attributes = new List<(string, string)>();
            if (style.TextFill != null)
                attributes.Add(("fill", Css(style.TextFill.Value)));
            if (style.UnderlineStyle != null)
                attributes.Add(("text-decoration", "underline"));
            return attributes;
        }

        // Floating objects of one story layer.
        private void FloatingObjects(PageFrame page, FloatingStory story, FloatingLayer layer)
        {
            // The in-front layer is read from the page's FrontObjects list; any other layer
            // filters the story's Objects by ReferenceOrder.Layer.
            if (layer == FloatingLayer.InFront)
                InFrontObjects(page);
            else
            {
                IEnumerable<FloatingObjectFrame> objects = story.Objects.Where(item => ReferenceOrder.Layer(item) == layer);
                foreach (var item in objects)
                {
                    // Item kinds are tested one after another, and an item that matches none of
                    // them draws nothing. Shapes without a fill or outline use the fixed fallback
                    // colors passed here.
                    if (item is FloatingShapeFrame shape)
                    {
                        Shape(shape.Bounds, shape.Geometry, shape.Fill, shape.Outline, shape.Transform, "#d6e4ff", "#2a57c2");
                        continue;
                    }

                    if (item is FloatingPictureFrame picture)
                    {
                        Image(picture.Image, picture.Drawing, picture.Bounds);
                        continue;
                    }

                    if (item is FloatingTextPathFrame textPath)
                    {
                        TextPath(textPath.Bounds, textPath.TextPath);
                        continue;
                    }

                    if (item is FloatingBanner banner)
                    {
                        // Banners are drawn through AnchoredContent with their block children and
                        // group children.
                        AnchoredContent(banner.Content, banner.Bounds, banner.Children, banner.GroupChildren);
                        continue;
                    }
                }
            }
        }


        // The page's floating objects in front of the text.
        private void InFrontObjects(PageFrame page)
        {
            // Only shapes, pictures and text paths are drawn from this list; items of any other
            // kind are passed over.
            foreach (var item in page.FloatingStory.FrontObjects)
            {
                if (item is FloatingShapeFrame shape)
                {
                    Shape(shape.Bounds, shape.Geometry, shape.Fill, shape.Outline, shape.Transform, "#d6e4ff", "#2a57c2");
                    continue;
                }

                if (item is FloatingPictureFrame picture)
                {
                    Image(picture.Image, picture.Drawing, picture.Bounds);
                    continue;
                }

                if (item is FloatingTextPathFrame textPath)
                {
                    TextPath(textPath.Bounds, textPath.TextPath);
                }
            }
        }

        /// <summary>
        /// Pictures and shapes return at once; a shape group draws its child blocks and then, like
        /// any kind not handled above, recurses into each group child with that child's own bounds,
        /// so nested groups draw depth-first.
        /// </summary>
        private void AnchoredContent(AnchoredObjectContent content, LayoutRect bounds, IReadOnlyList<BlockFrame> children, IReadOnlyList<GroupChildFrame> groupChildren)
        {
            switch (content.Kind)
            {
                case AnchoredObjectKind.Picture:
                    this.Image(content.Image!, content.Drawing!, bounds);
                    return;
                case AnchoredObjectKind.Shape:
                    this.Shape(bounds, content.Geometry, content.Fill, content.Outline, content.Transform, "#d6e4ff", "#2a57c2");
                    return;
                case AnchoredObjectKind.ShapeGroup:
                    this.Blocks(children);
                    break;
            }
            foreach (var child in groupChildren)
                this.AnchoredContent(child.Content, child.Bounds, child.Children, child.GroupChildren);
        }

        // A shape without a custom path draws its bounds.
        private void Shape(LayoutRect bounds, ShapeGeometry geometry, ShapeFill? fill, ShapeOutline? outline, ShapeTransform? transform, string fallbackFill, string? fallbackOutline)
        {
            // The size attributes and the transform go on the group element, so the path inside it
            // is transformed with the shape.
            writer.WriteStartElement("g");
            this.Bounds(bounds);
            // A null transform matches no case in Transform, so nothing is written for it.
            this.Transform(transform!, bounds);
            string path;
            // Without a custom path, AppendRect supplies the bounds as a closed rectangle path.
            if (geometry?.Path != null)
                path = CustomPath(geometry.Path, bounds);
            else
            {
                var rect = new StringBuilder();
                AppendRect(rect, bounds);
                path = rect.ToString();
            }
            writer.WriteStartElement("path");
            writer.WriteAttributeString("d", path);
            // A missing fill or outline falls back to the given colors at full opacity, with a
            // stroke width of 0 when there is no outline. Opacities are in hundred-thousandths, so
            // 75000 gives 0.75, and any nonzero Dash becomes a 2 2 pattern that ShapeStyle
            // multiplies by the stroke width.
            ShapeStyle(fill == null ? fallbackFill : Css(fill.Color), outline == null ? fallbackOutline : Css(outline.Color), outline?.Width ?? 0, fill == null ? 1 : fill.Opacity / 100_000d, outline == null ? 1 : outline.Opacity / 100_000d, outline == null || outline.Dash == 0 ? null : new[] { 2.0, 2.0 });
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        // Paints a raster picture the browser can display, positioned by its crop
        // offsets and clipped to its bounds; other picture types get a placeholder.
        private void Image(ImageRef image, DrawingImageProperties drawing, LayoutRect bounds)
        {
            // Only content types in BrowserImageTypes are embedded; any other type becomes an
            // unfilled placeholder rect at the bounds.
            if (!BrowserImageTypes.Contains(image.ContentType))
            {
                Placeholder(bounds);
                return;
            }
            // Each picture writes its own clipPath at its bounds, so the full image can be shifted
            // by the crop offsets while the clip hides what falls outside.
            string clip = this.Clip(bounds);
            writer.WriteStartElement("image");
            // The full image is placed at the bounds minus the crop offsets, at its drawing size;
            // bounds X 50 and CropLeft 10 put it at x 40, and the clip hides the 10px left of the
            // bounds.
            writer.WriteAttributeString("x", Px(bounds.X - drawing.CropLeft));
            writer.WriteAttributeString("y", Px(bounds.Y - drawing.CropTop));
            writer.WriteAttributeString("width", Px(drawing.Width));
            writer.WriteAttributeString("height", Px(drawing.Height));
            // preserveAspectRatio none stretches the image to exactly the given width and height.
            writer.WriteAttributeString("preserveAspectRatio", "none");
            writer.WriteAttributeString("clip-path", clip);
            writer.WriteAttributeString("data-image-key", this.diagnostics.ImageKey(image));
            // The image bytes are embedded as a base64 data URI, so the SVG does not depend on any
            // external file.
            writer.WriteAttributeString("href", "data:" + image.ContentType + ";base64," + Convert.ToBase64String(image.Bytes));
            writer.WriteEndElement();
        }

        // A floating WordArt object: one text line per text portion.
        private void TextPath(LayoutRect bounds, AnchoredTextPathContent textPath)
        {
            // The style string is built once and shared by every portion; double quotes in the
            // family name are escaped with a backslash, a null family becomes serif, and the text
            // is always italic.
            string style = "font-family:" + (textPath.FontFamily == null ? "serif" : textPath.FontFamily.Replace("\"", "\\\"")) + ";font-style:italic;font-size:" + Px(textPath.FontSize) + "px;fill:" + Css(textPath.Color);
            writer.WriteStartElement("g");
            this.Transform(textPath.Transform, bounds);
            // The baseline moves down by one font size before each portion is written; bounds Y
            // 100 and size 24 put the lines at y 124, 148 and so on.
            double y = bounds.Y;
            foreach (var portion in textPath.TextPortions)
            {
                y += textPath.FontSize;
                writer.WriteStartElement("text");
                writer.WriteAttributeString("x", Px(bounds.X));
                writer.WriteAttributeString("y", Px(y));
                writer.WriteAttributeString("style", style);
                writer.WriteString(portion);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void TableBackground(TableFrame table)
        {
            writer.WriteStartElement("g");
            // The table rect is filled with the background color, or none, and each row fill is
            // drawn over it inside the same group.
            RoundRect(table.Bounds, 0, table.BackgroundColor is null ? "none" : Css(table.BackgroundColor.Value), "none", 0, null);
            foreach (var fill in table.RowFills)
                RoundRect(fill.Bounds, 0, CssHex(fill.Hex), "none", 0, null);
            writer.WriteEndElement();
        }

        private void TableBorders(TableFrame table)
        {
            // Each cell draws its own four edges and skips those with style None, so an edge
            // shared by two cells is drawn once for each of them.
            foreach (var cell in table.Cells)
            {
                if (cell.Borders.Top.Style != TableBorderStyle.None)
                    BorderEdge(cell.Bounds.X, cell.Bounds.Y, Right(cell.Bounds), cell.Bounds.Y, Css(cell.Borders.Top.Color), cell.Borders.Top.Width, cell.Borders.Top.Style);
                if (cell.Borders.Bottom.Style != TableBorderStyle.None)
                    BorderEdge(cell.Bounds.X, Bottom(cell.Bounds), Right(cell.Bounds), Bottom(cell.Bounds), Css(cell.Borders.Bottom.Color), cell.Borders.Bottom.Width, cell.Borders.Bottom.Style);
                if (cell.Borders.Left.Style != TableBorderStyle.None)
                    BorderEdge(cell.Bounds.X, cell.Bounds.Y, cell.Bounds.X, Bottom(cell.Bounds), Css(cell.Borders.Left.Color), cell.Borders.Left.Width, cell.Borders.Left.Style);
                if (cell.Borders.Right.Style != TableBorderStyle.None)
                    BorderEdge(Right(cell.Bounds), cell.Bounds.Y, Right(cell.Bounds), Bottom(cell.Bounds), Css(cell.Borders.Right.Color), cell.Borders.Right.Width, cell.Borders.Right.Style);
            }
        }

        /// <summary>
        /// Dotted edges get dashes and gaps equal to the width; dashed edges get dashes three
        /// widths long with gaps one width long, so a 2px dashed edge has dashes of 6 and gaps of
        /// 2.
        /// </summary>
        private void BorderEdge(double x0, double y0, double x1, double y1, string colorHex, double width, TableBorderStyle style)
        {
            writer.WriteStartElement("line");
            writer.WriteAttributeString("x1", Px(x0));
            writer.WriteAttributeString("y1", Px(y0));
            writer.WriteAttributeString("x2", Px(x1));
            writer.WriteAttributeString("y2", Px(y1));
            writer.WriteAttributeString("stroke", CssHex(colorHex));
            writer.WriteAttributeString("stroke-width", Px(width, 4));
            if (style == TableBorderStyle.Dotted)
                writer.WriteAttributeString("stroke-dasharray", Px(width) + " " + Px(width));
            else if (style == TableBorderStyle.Dashed)
                writer.WriteAttributeString("stroke-dasharray", Px(width * 3) + " " + Px(width));
            writer.WriteEndElement();
        }

        private void Leaders(LineFrame line)
        {
            // A line without leaders writes nothing.
            if (line.Leaders.Count == 0)
                return;

            foreach (var leader in line.Leaders)
            {
                // Bullet leaders step by their own fixed spacing and all other characters by 2;
                // glyphs are placed while x stays at least 4 short of the right edge, so a leader
                // from 0 to 20 with step 2 draws nine glyphs at 0, 2, and so on up to 16.
                double step = leader.Text == "•" ? 4.583331 : 2d;
                for (double x = leader.Bounds.X; x <= Right(leader.Bounds) - 4; x += step)
                {
                    writer.WriteStartElement("text");
                    writer.WriteAttributeString("x", Px(x));
                    // Bullets sit on the line baseline; any other leader character is drawn 4.5
                    // lower.
                    writer.WriteAttributeString("y", Px(line.Baseline + (leader.Text == "•" ? 0 : 4.5)));
                    writer.WriteAttributeString("font-family", "serif");
                    writer.WriteAttributeString("font-size", Px(leader.FontSize));
                    writer.WriteAttributeString("fill", "#000000");
                    // A '-' leader is written as '.', and every other leader text is written as it
                    // is.
                    writer.WriteString(leader.Text == "-" ? "." : leader.Text);
                    writer.WriteEndElement();
                }
            }
        }

        // A full-page border: one stroked rect at the border's insets.
        private void PageBorder(PageBorderFrame border)
        {
            // The rect is the border bounds shrunk on each side by the insets; X 0, Width 816 and
            // a VerticalInset of 24 give x 24 and width 768.
            double w = border.StrokeWidth, v = border.VerticalInset, h = border.HorizontalInset;
            var band = new LayoutRect(border.Bounds.X + v, border.Bounds.Y + h, border.Bounds.Width - 2 * v, border.Bounds.Height - 2 * h);
            writer.WriteStartElement("rect");
            writer.WriteAttributeString("x", Px(band.X));
            writer.WriteAttributeString("y", Px(band.Y));
            writer.WriteAttributeString("width", Px(band.Width));
            writer.WriteAttributeString("height", Px(band.Height));
            writer.WriteAttributeString("fill", "none");
            writer.WriteAttributeString("stroke", Css(border.Color));
            writer.WriteAttributeString("stroke-width", Px(w, 6));
            writer.WriteEndElement();
        }

        // Line numbers, right aligned to each number's right edge.
        private void LineNumbers(IEnumerable<LineNumberFrame> lineNumbers)
        {
            const string color = "#505050";
            // Only entries with CalendarText are drawn; text-anchor end makes each string end at
            // RightEdge, so numbers of different lengths line up on the right.
            foreach (var n in lineNumbers)
                if (n.CalendarText != null)
                {
                    writer.WriteStartElement("text");
                    writer.WriteAttributeString("x", Px(n.RightEdge));
                    writer.WriteAttributeString("y", Px(n.Baseline));
                    writer.WriteAttributeString("text-anchor", "end");
                    writer.WriteAttributeString("font-family", "serif");
                    writer.WriteAttributeString("font-size", Px(n.FontSize));
                    writer.WriteAttributeString("fill", color);
                    writer.WriteString(n.CalendarText);
                    writer.WriteEndElement();
                }
        }

        // Revision change bars: one rect beside each changed line.
        private void RevisionBars(IEnumerable<RevisionChangeBar> bars)
        {
            foreach (var bar in bars)
            {
                // The bar takes its x and width from Box, but its top and height from the line's
                // rect, so it spans the full height of the changed line.
                double top = bar.Line.Rect.Y;
                double leftBar = bar.Box.X;
                writer.WriteStartElement("rect");
                writer.WriteAttributeString("x", Px(leftBar));
                writer.WriteAttributeString("y", Px(top));
                writer.WriteAttributeString("width", Px(bar.Box.Width));
                writer.WriteAttributeString("height", Px(bar.Line.Rect.Height));
                writer.WriteAttributeString("fill", "#F2F2F2");
                writer.WriteEndElement();
            }
        }

        private void ColumnSeparators(IEnumerable<ColumnSeparator> separators)
        {
            foreach (var s in separators)
                if (s.Height >= 1)
                {
                    writer.WriteStartElement("rect");
                    writer.WriteAttributeString("x", Px(s.X));
                    writer.WriteAttributeString("y", Px(s.Bottom - s.Height));
                    writer.WriteAttributeString("width", Px(s.Width));
                    writer.WriteAttributeString("height", Px(s.Height));
                    writer.WriteEndElement();
                }
        }

        // Writes a clipPath for the bounds and returns its clip-path reference.
        private string Clip(LayoutRect bounds)
        {
            // Ids join the page prefix and the counter, so prefix p2- gives p2-clip-0, p2-clip-1
            // and so on; the returned url(#id) string is the form that clip-path attributes take.
            string id = idPrefix + "clip-" + (nextId++).ToString(CultureInfo.InvariantCulture);
            writer.WriteStartElement("clipPath");
            writer.WriteAttributeString("id", id);
            // Inside a clipPath only the rect's geometry counts, so no fill is written.
            this.Rect(bounds, null);
            writer.WriteEndElement();
            return "url(#" + id + ")";
        }

        // Stands in for a picture the browser cannot display.
        private void Placeholder(LayoutRect bounds)
        {
            writer.WriteStartElement("rect");
            writer.WriteAttributeString("x", Px(bounds.X));
            writer.WriteAttributeString("y", Px(bounds.Y));
            writer.WriteAttributeString("width", Px(bounds.Width));
            writer.WriteAttributeString("height", Px(bounds.Height));
            // With fill none and no stroke, nothing is painted; the element only occupies the
            // picture's bounds.
            writer.WriteAttributeString("fill", "none");
            writer.WriteEndElement();
        }

        /// <summary>
        /// Fill and class attributes are written only when they are given.
        /// </summary>
        private void Rect(LayoutRect bounds, string? fill, string? cssClass = null)
        {
            writer.WriteStartElement("rect");
            writer.WriteAttributeString("x", Px(bounds.X));
            writer.WriteAttributeString("y", Px(bounds.Y));
            writer.WriteAttributeString("width", Px(bounds.Width));
            writer.WriteAttributeString("height", Px(bounds.Height));
            if (fill != null)
                writer.WriteAttributeString("fill", fill);
            if (cssClass != null)
                writer.WriteAttributeString("class", cssClass);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Dash values are joined with spaces using invariant formatting; a null or empty array
        /// writes no dash attribute.
        /// </summary>
        private void Rule(double x1, double y1, double x2, double y2, double width, string color, float[]? dashes = null)
        {
            writer.WriteStartElement("line"); 
            writer.WriteAttributeString("x1", Px(x1));
            writer.WriteAttributeString("y1", Px(y1));
            writer.WriteAttributeString("x2", Px(x2));
            writer.WriteAttributeString("y2", Px(y2));
            writer.WriteAttributeString("stroke", color); 
            writer.WriteAttributeString("stroke-width", Px(width));
            if (dashes != null && dashes.Length > 0)
                writer.WriteAttributeString("stroke-dasharray", string.Join(" ", dashes.Select(value => value.ToString(CultureInfo.InvariantCulture))));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes attributes onto the element that is currently open, so it must be called before
        /// any child content is written to that element.
        /// </summary>
        private void Bounds(LayoutRect bounds)
        {
            writer.WriteAttributeString("width", Px(bounds.Width));
            writer.WriteAttributeString("height", Px(bounds.Height));
            writer.WriteAttributeString("aria-label", "paragraph bounds");
        }

        /// <summary>
        /// Only a ScaleTransform writes anything: it scales about the bounds' top-left corner and
        /// then shifts by Translate; with bounds X 100, ScaleX 2 and Translate X 0, x 110 maps to
        /// 120. Like Bounds, it must run while the element is still open for attributes.
        /// </summary>
        private void Transform(ShapeTransform transform, LayoutRect bounds)
        {
            switch (transform)
            {
                case ScaleTransform t:
                    writer.WriteAttributeString("transform", FormattableString.Invariant($"translate({Px(bounds.X + t.Translate.X)},{Px(bounds.Y + t.Translate.Y)}) scale({t.ScaleX},{t.ScaleY}) translate({Px(-bounds.X)},{Px(-bounds.Y)})"));
                    break;
            }
        }

        /// <summary>
        /// Everything goes into a single style attribute; stroke properties appear only when there
        /// is a stroke color, and a dash pattern is multiplied by the stroke width, so 2 2 at width
        /// 1.5 gives dashes and gaps of 3. With no pattern the dasharray is none.
        /// </summary>
        private void ShapeStyle(string fill, string? stroke, double strokeWidth, double fillOpacity, double strokeOpacity, IReadOnlyList<double>? dashPattern)
        {
            var parts = new List<string>
            {
                "fill:" + fill,
                "fill-opacity:" + fillOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture),
            };

            if (stroke != null)
            {
                parts.Add("stroke:" + stroke);
                parts.Add("stroke-opacity:" + strokeOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture));
                parts.Add("stroke-width:" + Px(strokeWidth, 4));
                if (dashPattern != null && dashPattern.Count > 0)
                    parts.Add("stroke-dasharray:" + string.Join(" ", dashPattern.Select(value => Px(value * strokeWidth))));
                else
                    parts.Add("stroke-dasharray:none");
            }

            writer.WriteAttributeString("style", string.Join(";", parts));
        }

        // Custom geometry path scaled from its own coordinate space into the bounds.
        private static string CustomPath(ShapeCustomPath path, LayoutRect bounds)
        {
            // Maps the path's own coordinate box onto the bounds: a path 21600 wide in 216px
            // bounds gives scaleX 0.01, so point x 10800 lands at bounds.X plus 108. A zero or
            // negative path size keeps a scale of 1.
            double scaleX = path.Width > 0 ? bounds.Width / path.Width : 1;
            double scaleY = path.Height > 0 ? bounds.Height / path.Height : 1;
            var d = new StringBuilder();
            foreach (var command in path.Commands)
            {
                // Each command writes its verb followed by its points as x y pairs separated by
                // spaces; the final trailing space is trimmed.
                d.Append(command.Verb);
                foreach (var point in command.Points)
                    d.Append(Px(bounds.X + point.X * scaleX)).Append(' ').Append(Px(bounds.Y + point.Y * scaleY)).Append(' ');
            }
            return d.ToString().TrimEnd();
        }

        /// <summary>
        /// Two uppercase hex digits per channel: R 255, G 0, B 128 gives #FF0080.
        /// </summary>
        private static string Css(ColorRgb color) =>
            "#" + color.R.ToString("X2", CultureInfo.InvariantCulture) + color.G.ToString("X2", CultureInfo.InvariantCulture) + color.B.ToString("X2", CultureInfo.InvariantCulture);

        private static double Right(LayoutRect bounds) => bounds.X + bounds.Width;

        private static double Bottom(LayoutRect bounds) => bounds.Y + bounds.Height;

        /// <summary>
        /// Adds a leading '#' when it is missing, so FFFF00 becomes #FFFF00; null is returned as it
        /// is.
        /// </summary>
        private static string CssHex(string hex) => hex == null || hex.StartsWith('#') ? hex! : "#" + hex;
        /// <summary>
        /// The comparer ignores case, so IMAGE/PNG matches image/png.
        /// </summary>
        private static HashSet<string> BrowserImageTypes { get; } = new(StringComparer.OrdinalIgnoreCase)
        {
            "image/png",
            "image/jpeg",
            "image/gif",
            "image/webp",
            "image/svg+xml",
        };
        /// <summary>
        /// The path moves to the top-left corner, runs across to the right edge, down to the bottom
        /// and back to the left edge, and Z closes the left side.
        /// </summary>
        internal static void AppendRect(StringBuilder d, LayoutRect rect) =>
            d.Append('M').Append(Px(rect.X)).Append(' ').Append(Px(rect.Y))
                .Append('H').Append(Px(Right(rect)))
                .Append('V').Append(Px(Bottom(rect)))
                .Append('H').Append(Px(rect.X)).Append('Z');
    }
}
