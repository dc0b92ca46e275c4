/*
 * Turns the drawing, VML picture, embedded object and mc:AlternateContent children of a run into
 * Inline models appended to a list the caller owns. TryAppendDrawingChild tries an inline text
 * box, then an inline shape, then a plain picture, and passes anything it does not consume to
 * TryAppendFloatingChild, which delegates to AnchoredObjectParser. TryAppendAlternateContentChild
 * runs TryAppendDrawingChild on each Choice and the Fallback with separate inline and diagnostic
 * lists, then copies only the chosen branch. Text box and shape bodies are parsed back through
 * DocxParser via StoryContentParser, and media loading depends on
 * ctx.FieldReader.ShouldEmitResultContent().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Layout.Drawing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

internal static class InlineDrawingParser
{
    /// <summary>
    /// Builds a delegate that parses a container's block children with the context from
    /// ForDrawingBlockContent and keeps only each parsed Block, so text box and shape bodies reuse
    /// the main block parser.
    /// </summary>
    private static AnchoredObjectParser.StoryParser StoryContentParser(ParseContext ctx)
        => (container, path) => DocxParser
            .ParseBlockElements(container, path, ctx.ForDrawingBlockContent())
            .Select(parsedBlock => parsedBlock.Block)
            .ToArray();

    // Handles a child of a w:r that is a drawing, picture or embedded object. Returns true when the child was
    // consumed as inline or floating content, so the caller does not render it again.
    internal static bool TryAppendDrawingChild(
        OpenXmlElement child,
        string? sourcePath,
        ParseContext ctx,
        List<Inline> inlines)
    {
        var diagnostics = ctx.Diagnostics;
        // StoryPart can be null; the embedded object branch and the floating image loader both
        // test for that.
        var mainPart = ctx.StoryPart;
        // Image branches only load media when this content will actually be emitted.
        var fieldReader = ctx.FieldReader;
        // imagePart is null when result content is suppressed or there is no story part, so one
        // null check gates every branch that may load media.
        var imagePart = fieldReader.ShouldEmitResultContent() ? mainPart : null;

        switch (child)
        {
            // LocalNameIs tests whether the drawing has a direct child named "inline"; anchored
            // drawings do not match and reach the floating path at the end.
            case W.Drawing drawing when LocalNameIs(drawing, "inline"):
                if (imagePart is not null)
                {
                    // The order is text box, then shape, then plain picture, and the first
                    // non-null result is the only one added.
                    var textBox = AnchoredObjectParser.ParseInlineTextBox(
                        drawing,
                        sourcePath,
                        diagnostics,
                        StoryContentParser(ctx),
                        ctx.StyleResolver.ThemeColors);
                    if (textBox is not null)
                    {
                        inlines.Add(textBox);
                    }
                    else
                    {
                        // Shape images are loaded with Floating anchoring and a placeholder
                        // fallback.
                        var shape = AnchoredObjectParser.ParseInlineShape(
                            drawing,
                            sourcePath,
                            diagnostics,
                            StoryContentParser(ctx),
                            (relationshipId, path) => ImageLoader.LoadImage(
                                relationshipId,
                                imagePart,
                                path,
                                diagnostics,
                                ImageLoader.ImageAnchoring.Floating,
                                ImageLoader.ImageFallback.Placeholder),
                            ctx.StyleResolver.ThemeColors);
                        if (shape is not null)
                        {
                            inlines.Add(shape);
                        }
                        else
                        {
                            var image = TryParseInlineDrawing(drawing, imagePart, sourcePath, diagnostics);
                            if (image is not null)
                            {
                                inlines.Add(image);
                            }
                        }
                    }
                }
                // Returns true even when nothing was added, so an inline drawing is never retried
                // as floating content.
                return true;

            case W.Picture picture:
                // The horizontal rule test needs only emission to be on, not a story part.
                if (fieldReader.ShouldEmitResultContent()
                    && VmlPictureParser.TryParseHorizontalRule(picture, sourcePath, diagnostics) is { } rule)
                {
                    inlines.Add(rule);
                    return true;
                }

                // The remaining VML branches follow the same text box, shape, picture order as
                // inline drawings.
                if (imagePart is not null)
                {
                    var textBox = AnchoredObjectParser.ParseInlineTextBox(
                        picture,
                        sourcePath,
                        diagnostics,
                        StoryContentParser(ctx));
                    if (textBox is not null)
                    {
                        inlines.Add(textBox);
                        return true;
                    }

                    var shape = AnchoredObjectParser.ParseInlineShape(
                        picture,
                        sourcePath,
                        diagnostics,
                        StoryContentParser(ctx),
                        (relationshipId, path) => ImageLoader.LoadImage(
                            relationshipId,
                            imagePart,
                            path,
                            diagnostics,
                            ImageLoader.ImageAnchoring.Floating,
                            ImageLoader.ImageFallback.Placeholder));
                    if (shape is not null)
                    {
                        inlines.Add(shape);
                        return true;
                    }

                    if (VmlPictureParser.ParseInlinePicture(picture, imagePart, sourcePath, diagnostics) is { } image)
                    {
                        inlines.Add(image);
                        return true;
                    }
                }
                // A picture that produced nothing leaves the switch and is offered to the floating
                // parser.
                break;

            case W.EmbeddedObject embedded:
                // Floating OLE containers must never paint their EMF preview as ordinary flow content.
                if (imagePart is not null && !VmlPictureParser.IsFloatingObject(embedded))
                {
                    if (AnchoredObjectParser.ParseInlineTextBox(
                        embedded,
                        sourcePath,
                        diagnostics,
                        StoryContentParser(ctx)) is { } textBox)
                    {
                        inlines.Add(textBox);
                        return true;
                    }
                }

                // A non-floating object with a story part is consumed even when emission is off or
                // no image comes back, so its preview is never rendered elsewhere.
                if (mainPart is not null && !VmlPictureParser.IsFloatingObject(embedded))
                {
                    if (imagePart is not null)
                    {
                        var image = VmlPictureParser.ParseInlineObject(
                            embedded,
                            imagePart,
                            sourcePath,
                            diagnostics);
                        if (image is not null)
                        {
                            inlines.Add(image);
                        }
                    }

                    return true;
                }
                break;
        }

        // Reached for anchored drawings, unconsumed pictures, floating or partless objects and any
        // other child; the floating parser decides whether it counts as consumed.
        return TryAppendFloatingChild(child, sourcePath, ctx, inlines);
    }

    // mc:AlternateContent: the first Choice whose drawing yields visible content wins. Otherwise the Fallback is used
    // when it yields visible content, or any content when no Choice produced something. A non-empty Choice is the
    // last resort.
    internal static void TryAppendAlternateContentChild(
        OpenXmlElement alternate,
        string? sourcePath,
        ParseContext ctx,
        List<Inline> inlines)
    {
        var diagnostics = ctx.Diagnostics;
        // With emission off, nothing is appended and no diagnostic is recorded.
        if (!ctx.FieldReader.ShouldEmitResultContent())
        {
            return;
        }

        List<Inline>? choiceContent = null;
        List<Diagnostic>? choiceDiagnostics = null;
        foreach (var choice in AlternateContentChildren(alternate, "Choice"))
        {
            var choiceDrawing = FirstChildDrawing(choice);
            if (choiceDrawing is null)
            {
                continue;
            }

            var candidateInlines = new List<Inline>();
            var candidateDiagnostics = new List<Diagnostic>();
            // Each candidate gets its own lists through a with-copy of the context, so a rejected
            // branch leaves no diagnostics behind.
            TryAppendDrawingChild(
                choiceDrawing,
                sourcePath,
                ctx with { Diagnostics = candidateDiagnostics },
                candidateInlines);
            if (candidateInlines.Count == 0)
            {
                continue;
            }

            // Visible means at least one inline that is not an ImageRunModel with a null Image; a
            // Choice yielding only an image run without Image is kept as a fallback candidate.
            if (candidateInlines.Any(static inline => inline is not ImageRunModel { Image: null }))
            {
                diagnostics.AddRange(candidateDiagnostics);
                inlines.AddRange(candidateInlines);
                return;
            }

            // Remember the first non-empty Choice in case the Fallback yields nothing better.
            choiceContent ??= candidateInlines;
            choiceDiagnostics ??= candidateDiagnostics;
        }

        var fallback = FirstAlternateContentChild(alternate, "Fallback");
        var fallbackDrawing = fallback is not null ? FirstChildDrawing(fallback) : null;
        if (fallbackDrawing is not null)
        {
            var fallbackInlines = new List<Inline>();
            var fallbackDiagnostics = new List<Diagnostic>();
            TryAppendDrawingChild(
                fallbackDrawing,
                sourcePath,
                ctx with { Diagnostics = fallbackDiagnostics },
                fallbackInlines);
            // Example: the Choice yields only an image run with a null Image and the Fallback
            // yields the same, so the Fallback is rejected and the remembered Choice is used
            // below.
            if (fallbackInlines.Any(static inline => inline is not ImageRunModel { Image: null })
                || (fallbackInlines.Count > 0 && choiceContent is null))
            {
                diagnostics.AddRange(fallbackDiagnostics);
                inlines.AddRange(fallbackInlines);
                // The info diagnostic follows the Fallback's own diagnostics.
                diagnostics.Add(new Diagnostic(
                    "floating-fallback-used",
                    DiagnosticSeverity.Info,
                    "An mc:AlternateContent Choice produced no renderable content; its mc:Fallback presentation was used.",
                    sourcePath));
                return;
            }
        }

        if (choiceContent is not null)
        {
            // choiceDiagnostics is set together with choiceContent, so it is non-null here.
            diagnostics.AddRange(choiceDiagnostics!);
            inlines.AddRange(choiceContent);
            return;
        }

        // Reached when no branch had a drawing, picture or object, or every branch produced an
        // empty list.
        diagnostics.Add(new Diagnostic(
            "floating-content-unsupported",
            DiagnosticSeverity.Info,
            "An mc:AlternateContent run child had no renderable drawing/picture/object branch; it was dropped.",
            sourcePath));
    }

    private static IEnumerable<OpenXmlElement> AlternateContentChildren(OpenXmlElement alternate, string localName) =>
        alternate.ChildElements.Where(e => string.Equals(e.LocalName, localName, StringComparison.Ordinal));

    /// <summary>
    /// Searches all descendants in document order, matching drawing, pict or object by local name
    /// only.
    /// </summary>
    private static OpenXmlElement? FirstChildDrawing(OpenXmlElement container) => container
        .Descendants<OpenXmlElement>()
        .FirstOrDefault(static e => e.LocalName is "drawing" or "pict" or "object");

    private static OpenXmlElement? FirstAlternateContentChild(OpenXmlElement alternate, string localName) =>
        AlternateContentChildren(alternate, localName).FirstOrDefault();

    /// <summary>
    /// Returns true (consumed) when emission is off so suppressed content is not rendered, false
    /// when AnchoredObjectParser.TryParse declines, and true with nothing appended when parsing
    /// succeeds but yields no object.
    /// </summary>
    private static bool TryAppendFloatingChild(
        OpenXmlElement child,
        string? sourcePath,
        ParseContext ctx,
        List<Inline> inlines)
    {
        if (!ctx.FieldReader.ShouldEmitResultContent())
        {
            return true;
        }

        var mainPart = ctx.StoryPart;
        var diagnostics = ctx.Diagnostics;
        if (!AnchoredObjectParser.TryParse(
                child,
                sourcePath,
                diagnostics,
                StoryContentParser(ctx),
                (relationshipId, path) => mainPart is null
                    ? null
                    : ImageLoader.LoadImage(
                        relationshipId,
                        mainPart,
                        path,
                        diagnostics,
                        ImageLoader.ImageAnchoring.Floating,
                        ImageLoader.ImageFallback.Placeholder),
                out var floating,
                ctx.StyleResolver.ThemeColors))
        {
            return false;
        }

        if (floating is not null)
        {
            inlines.Add(floating);
        }

        return true;
    }

    /// <summary>
    /// Builds an image run from wp:inline: wp:extent gives the size, the blip's relationship
    /// supplies the picture, and wp:effectExtent adds top and bottom margins.
    /// </summary>
    private static ImageRunModel? TryParseInlineDrawing(
        W.Drawing drawing,
        OpenXmlPart mainPart,
        string? sourcePath,
        List<Diagnostic> diagnostics)
    {
        var inline = drawing.GetFirstChild<DW.Inline>();
        var extent = inline?.GetFirstChild<DW.Extent>();
        var width = EmuPoints(extent?.Cx?.InnerText);
        var height = EmuPoints(extent?.Cy?.InnerText);
        // A width or height of zero or less, including the 0 that EmuPoints returns for a null or
        // out-of-range conversion, drops the picture with a warning.
        if (width <= 0 || height <= 0)
        {
            diagnostics.Add(new Diagnostic(
                "inline-image-no-extent",
                DiagnosticSeverity.Warning,
                "An inline w:drawing picture has no positive extent; it was dropped.",
                sourcePath));
            return null;
        }

        var blip = DescendantNamed(inline, "blip");
        // The "embed" attribute is preferred; "link" is read only when "embed" is absent.
        var relationshipId = blip is null
            ? null
            : DrawingXml.Attr(blip, "embed") ?? DrawingXml.Attr(blip, "link");

        // The picture is referenced by the blip's r:embed or r:link relationship id; without one a placeholder
        // frame at the declared extent is used.
        ImageRef? decoded = null;
        if (relationshipId is not null)
        {
            decoded = ImageLoader.LoadImage(
                relationshipId,
                mainPart,
                sourcePath,
                diagnostics,
                ImageLoader.ImageAnchoring.Inline,
                ImageLoader.ImageFallback.Placeholder);
        }
        else
        {
            // The first non-misc child of graphicData and its uri are used only in the warning
            // text; decoded stays null and the model is still built at the declared size.
            var graphicData = DescendantNamed(inline, "graphicData");
            var payload = graphicData?.ChildElements.FirstOrDefault(e => e is not OpenXmlMiscNode);

            diagnostics.Add(new Diagnostic(
                "image-missing",
                DiagnosticSeverity.Warning,
                $"Inline drawing payload '{payload?.LocalName ?? "none"}' (graphicData uri " +
                $"'{(graphicData is null ? "" : DrawingXml.Attr(graphicData, "uri"))}') has no embedded picture " +
                "reference; a placeholder frame at its declared extent is used.",
                sourcePath));
        }

        var effectExtent = inline?.GetFirstChild<DW.EffectExtent>();
        // The model carries the extent in points plus image properties read from the same
        // wp:inline element.
        ImageRunModel model = new(decoded, width, height, DrawingImagePropertiesParser.ParseDrawingMl(inline))
        {
            SourcePath = sourcePath
        };
        // Effect extents are clamped at zero, so a negative edge adds no space.
        model.EffectExtentTopPoints = Math.Max(0d, EmuPoints(effectExtent?.TopEdge?.InnerText));
        model.EffectExtentBottomPoints = Math.Max(0d, EmuPoints(effectExtent?.BottomEdge?.InnerText));
        return model;
    }

    /// <summary>
    /// Converts an EMU string to points, using 0 when the conversion gives null or its magnitude
    /// exceeds 2147483648, so such values behave like a missing extent.
    /// </summary>
    private static double EmuPoints(string? raw)
    {
        var value = OoxmlMeasure.EmusToPoints(raw) ?? 0d;
        return Math.Abs(value) <= 2147483648d ? value : 0d;
    }

    /// <summary>
    /// True when any direct child has that local name, using an ordinal comparison; the element's
    /// own name is not checked.
    /// </summary>
    private static bool LocalNameIs(OpenXmlElement element, string name) =>
        element.ChildElements.Any(e => string.Equals(e.LocalName, name, StringComparison.Ordinal));

    /// <summary>
    /// Returns the first descendant in document order whose local name matches, ignoring namespace.
    /// </summary>
    private static OpenXmlElement? DescendantNamed(OpenXmlElement element, string name) =>
        element.Descendants<OpenXmlElement>()
            .FirstOrDefault(e => string.Equals(e.LocalName, name, StringComparison.Ordinal));
}
