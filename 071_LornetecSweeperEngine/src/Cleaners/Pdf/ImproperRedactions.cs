using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics;
using UglyToad.PdfPig.Graphics.Colors;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

/// <summary>
/// Detects visual redactions that are not backed by a real text removal.
/// </summary>
/// <remarks>
/// A PDF "redaction" may be implemented by drawing a black box over the text, or by annotations such as /Redact, filled /Square and black
/// /Highlight. These look redacted to recipients even though the underlying text remains in the file.
///
/// This cleaner treats black, closed, axis-aligned vector rectangles as fills which may cover text. A letter whose centre lies inside an
/// annotation box is covered. A letter inside a content stream fill is covered when the fill is drawn after the letter, or when the fill is
/// drawn before the letter and the letter's colour cannot be told apart from the fill. Each run of covered letters is recorded in the report
/// as metadata and the file is reported as containing an improper redaction.
///
/// When the drawing order of a page cannot be built and the page holds a black box, the check is reported as incomplete.
/// </remarks>
internal partial class ImproperRedactions : IPdfPigScanStep
{
    public void Scan(Config config, PdfDocument doc, FileScanBuilder report)
    {
        bool issueReported = false;
        bool exceptions = false;

        // Every covered run is recorded as metadata, but the issue is added only once per
        // document.
        void recordRedaction(string coveredText)
        {
            report.Add(new MetadataEntry.ImproperRedaction(coveredText));

            if (issueReported)
            {
                return;
            }

            report.Add(new Issue.ImproperRedaction());
            issueReported = true;
        }

        foreach (Page page in doc.GetPages())
        {
            var pageLetters = page.Letters;

            // A page with no letters has nothing to hide and cannot make the check incomplete.
            if (pageLetters.Count == 0)
            {
                continue;
            }

            var fillBoxes = GetAnnotationFillBoxes(page);
            var contentDrawOrder = ContentDrawOrder.Build(doc, page);
            IReadOnlyList<RectFill> pathFills = Array.Empty<RectFill>();

            if (contentDrawOrder is null)
            {
                // Without a drawing order, content stream fills cannot be placed before or after
                // the text, so they are skipped. The check is marked incomplete only when such a
                // page holds a black box that could have hidden something.
                exceptions |= ContainsUnverifiableFill(page);
            }
            else
            {
                pathFills = GetPathFills(page, contentDrawOrder);
            }

            // Annotation boxes are still checked on pages without a drawing order, because
            // annotations always draw over the content.
            AppendImproperRedactions(pageLetters, fillBoxes, pathFills, recordRedaction);
        }

        if (exceptions)
        {
            report.Add(new Issue.IncompleteCheck(new[] { MetadataKind.ImproperRedaction }));
        }
    }

    /// <summary>
    /// Records each run of visible letters hidden by a fill as a single entry.
    /// </summary>
    /// <param name="verifiedFillBoxes">Annotation fill boxes, which are drawn over the page content.</param>
    /// <param name="pathFills">Content stream fills with the count of text shown before each.</param>
    private static void AppendImproperRedactions(
        IReadOnlyList<Letter> letters,
        IReadOnlyList<PdfRectangle> verifiedFillBoxes,
        IReadOnlyList<RectFill> pathFills,
        Action<string> recordRedaction)
    {
        // Every covering box is computed first, because the overlap check on the next pass needs
        // to know which letters are uncovered anywhere on the page.
        var coveringBoxes = new PdfRectangle?[letters.Count];

        for (int i = 0; i < letters.Count; i++)
        {
            // Letters drawn with an invisible rendering mode are never shown, so a box over them
            // hides nothing and they always break a run.
            coveringBoxes[i] = IsNonRendering(letters[i])
                ? null
                : FindCoveringBox(letters[i], verifiedFillBoxes, pathFills);
        }

        var run = new StringBuilder();

        for (int i = 0; i < letters.Count; i++)
        {
            Letter letter = letters[i];
            PdfRectangle? coveringBox = coveringBoxes[i];

            // A covered letter is dropped when an uncovered copy of the same character lies inside
            // the same box, since the box does not hide that text from view.
            if (coveringBox is not null && !IsOverlappedByAnother(letters, coveringBoxes, i, coveringBox.Value))
            {
                run.Append(letter.Value);
            }
            else
            {
                // Any uncovered or invisible letter ends the current run, so text from separate
                // boxes is reported as separate entries.
                Flush(run, recordRedaction);
            }
        }

        // Flushes the last run when the page ends while still inside a box.
        Flush(run, recordRedaction);
    }

    private static bool IsNonRendering(Letter letter) =>
        letter.RenderingMode == TextRenderingMode.Neither || letter.RenderingMode == TextRenderingMode.NeitherClip;

    /// <summary>
    /// Whether a letter with the same value that is not covered by any fill lies inside the box, so the box does not hide that text.
    /// </summary>
    private static bool IsOverlappedByAnother(
        IReadOnlyList<Letter> letters,
        PdfRectangle?[] coveringBoxes,
        int index,
        PdfRectangle box)
    {
        string text = letters[index].Value;

        for (int i = 0; i < letters.Count; i++)
        {
            // Only letters that are not covered by any box count as evidence that the box does not
            // hide this text.
            if (coveringBoxes[i] is null && letters[i].Value == text &&
                IsInside(box, letters[i].BoundingBox))
            {
                return true;
            }
        }

        return false;
    }

    private static void Flush(StringBuilder run, Action<string> recordRedaction)
    {
        // Trimming removes the spaces at run edges. A run made only of whitespace is dropped, so
        // empty boxes never produce an entry.
        string text = run.ToString().Trim();
        run.Clear();

        if (!string.IsNullOrWhiteSpace(text))
        {
            recordRedaction(text);
        }
    }

    /// <summary>
    /// The boxes of annotations that visibly fill their area, as these always draw over the page content.
    /// Most annotations use <see cref="Annotation.Rectangle"/>; annotations with QuadPoints use one box per quadrilateral.
    /// </summary>
    private static IReadOnlyList<PdfRectangle> GetAnnotationFillBoxes(Page page)
    {
        var boxes = new List<PdfRectangle>();

        foreach (Annotation annotation in page.GetAnnotations())
        {
            if (IsVisibleFill(annotation))
            {
                boxes.AddRange(GetCoveredBoxes(annotation));
            }
        }

        return boxes;
    }

    /// <summary>
    /// <see cref="Annotation.QuadPoints"/> are rectangles, one per marked line of text - otherwise default to rectangle.
    /// </summary>
    private static IReadOnlyList<PdfRectangle> GetCoveredBoxes(Annotation annotation)
    {
        var quadPoints = annotation.QuadPoints;

        // Without QuadPoints the whole annotation rectangle is used. Otherwise each quadrilateral
        // gives its own box, so gaps between marked lines are not counted as covered.
        if (quadPoints is null || quadPoints.Count == 0)
        {
            return new[] { annotation.Rectangle };
        }

        var boxes = new List<PdfRectangle>(quadPoints.Count);

        foreach (var quadPoint in quadPoints)
        {
            boxes.Add(GetBoundingBox(quadPoint));
        }

        return boxes;
    }

    /// <summary>
    /// The axis-aligned box around the quadrilateral's four corners.
    /// </summary>
    private static PdfRectangle GetBoundingBox(QuadPointsQuadrilateral quadPoint)
    {
        double left = double.MaxValue, bottom = double.MaxValue, right = double.MinValue, top = double.MinValue;
        foreach (var point in quadPoint.Points)
        {
            left = Math.Min(left, point.X);
            bottom = Math.Min(bottom, point.Y);
            right = Math.Max(right, point.X);
            top = Math.Max(top, point.Y);
        }

        return new PdfRectangle(left, bottom, right, top);
    }

    /// <summary>
    /// Whether the annotation is shown and visibly fills its area.
    /// </summary>
    /// <remarks>
    /// /Redact always counts.
    /// /Square counts when it has an /IC fill and is opaque.
    /// /Highlight counts when its /C colour is black and it is opaque.
    /// </remarks>
    private static bool IsVisibleFill(Annotation annotation)
    {
        // Hidden and NoView annotations are never drawn, so they cannot cover text.
        if (annotation.Flags.HasFlag(AnnotationFlags.Hidden) || annotation.Flags.HasFlag(AnnotationFlags.NoView))
        {
            return false;
        }

        switch (GetSubtype(annotation))
        {
            // A /Redact annotation counts as covering whatever its colour or opacity.
            case "Redact" :
                return true;
            case "Square" when HasFillColor(annotation):
                return IsVisiblyOpaque(annotation);
            case "Highlight" when IsBlack(GetColor(annotation, "C")):
                return IsVisiblyOpaque(annotation);
            default:
                return false;
        }
    }

    /// <summary>
    /// The annotation <c>Subtype</c>, e.g. Text, Square, Highlight, Redact.
    /// </summary>
    private static string? GetSubtype(Annotation annotation)
    {
        return GetDictionaryEntry<NameToken>(annotation, "Subtype", out var subtype) ? subtype.Data : null;
    }

    /// <summary>
    /// Whether the annotation has a non-empty IC entry and so fills its box with colour.
    /// </summary>
    private static bool HasFillColor(Annotation annotation)
    {
        return GetDictionaryEntry<ArrayToken>(annotation, "IC", out var ic) && ic.Data.Count > 0;
    }

    /// <summary>
    /// Whether the annotation has no /CA entry, or an opacity of at least 0.9.
    /// </summary>
    private static bool IsVisiblyOpaque(Annotation annotation)
    {
        // A missing /CA means full opacity. For example, 0.9 counts as opaque but 0.85 does not.
        return !GetDictionaryEntry<NumericToken>(annotation, "CA", out var opacity) || opacity.Data >= 0.9;
    }

    /// <summary>
    /// The decoded RGB value of the specified annotation as a colour or <c>null</c> if not found.
    /// </summary>
    private static Color? GetColor(Annotation annotation, string key)
    {
        return GetDictionaryEntry<ArrayToken>(annotation, key, out var colour) ? DecodeColor(colour) : null;
    }

    private static bool GetDictionaryEntry<T>(Annotation annotation, string key, out T value)
        where T : class, IToken
    {
        if (annotation.AnnotationDictionary.Data.TryGetValue(key, out var token) && token is T typed)
        {
            value = typed;
            return true;
        }

        value = default!;
        return false;
    }

    /// <summary>
    /// All filled boxes in the page content stream.
    /// </summary>
    private static IReadOnlyList<RectFill> GetPathFills(Page page, ContentDrawOrder contentDrawOrder)
    {
        var fills = new List<RectFill>();

        IReadOnlyList<PdfPath> paths = page.Paths;

        for (int i = 0; i < paths.Count; i++)
        {
            PdfPath path = paths[i];

            // Clipping paths only restrict drawing and paint nothing, so they cannot cover text.
            if (!path.IsFilled || path.IsClipping)
            {
                continue;
            }

            Color? fillColor = ToColor(path.FillColor);
            // Every subpath of a path shares the same position in the drawing order.
            int textShownBefore = contentDrawOrder.TextShownBefore(i);

            foreach (PdfSubpath subpath in path)
            {
                if (TryGetBox(subpath, out PdfRectangle box))
                {
                    fills.Add(new RectFill(box, fillColor, textShownBefore));
                }
            }
        }

        return fills;
    }

    /// <summary>
    /// Finds the annotation box or content stream fill that hides the letter.
    /// </summary>
    /// <remarks>
    /// Annotation boxes are checked first. Of the content stream fills, the last one drawn after the letter wins and covers it when
    /// black. Otherwise the last one drawn before the letter covers it only when black and the letter's colour cannot be told apart from it.
    /// </remarks>
    private static PdfRectangle? FindCoveringBox(Letter letter, IReadOnlyList<PdfRectangle> boxes, IReadOnlyList<RectFill> pathFills)
    {
        foreach (PdfRectangle box in boxes)
        {
            if (IsInside(box, letter.BoundingBox))
            {
                return box;
            }
        }

        RectFill? shownBefore = null;
        RectFill? shownAfter = null;

        foreach (RectFill fill in pathFills)
        {
            if (!IsInside(fill.Box, letter.BoundingBox))
            {
                continue;
            }

            // A letter whose sequence number is at most the count of text shown before the fill
            // was drawn before that fill, so the fill lies on top of it. Later fills in the list
            // overwrite earlier matches, so the last matching fill on each side wins.
            if (letter.TextSequence <= fill.TextShownBefore)
            {
                shownBefore = fill;
            }
            else
            {
                shownAfter = fill;
            }
        }

        // A black fill drawn over the letter hides it whatever the letter's colour, so no colour
        // comparison is needed.
        if (shownBefore is { } earlier)
        {
            return IsBlack(earlier.Fill) ? earlier.Box : null;
        }

        // A fill drawn before the letter sits underneath it. It hides the letter only when the
        // fill is black and the letter's colour blends into it; an unknown colour on either side
        // gives no cover.
        if (shownAfter is not { } later || later.Fill is not { } fillColor || !IsBlack(fillColor))
        {
            return null;
        }

        // When the letter colour cannot be resolved, for example a pattern colour, the letter is
        // treated as visible rather than guessed at.
        return ToColor(letter.Color) is { } letterColor && ColourUtils.AreIndistinguishable(letterColor, fillColor, 2500)
            ? later.Box
            : null;
    }

    /// <summary>
    /// Whether the colour is dark enough to hide text.
    /// </summary>
    private static bool IsBlack(Color? color)
    {
        // Luminance at or below 0.15 counts as dark enough to hide text.
        return color is { } c && ColourUtils.Luminance(c) <= 0.15;
    }

    private static Color? ToColor(IColor? color)
    {
        // Pattern colours cannot resolve an individual colour
        if (color is null or PatternColor)
        {
            return null;
        }

        try
        {
            // If the colour cannot be converted to RGB, the exception is caught and the colour is
            // treated as unknown, so a fill in that colour is never counted as black.
            var (r, g, b) = color.ToRGBValues();
            return ToDrawingColor(r, g, b);
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Decodes an annotation colour array of colour space components,
    /// e.g. an array of one (gray), three (RGB) or four (CMYK) numbers, 0 to 1.
    /// </summary>
    private static Color? DecodeColor(ArrayToken array)
    {
        IReadOnlyList<IToken> components = array.Data;

        switch (components.Count)
        {
            case 1 when GetNumber(components[0]) is { } gray:
                return ToDrawingColor(gray, gray, gray);
            case 3 when GetNumber(components[0]) is { } red
                        && GetNumber(components[1]) is { } green
                        && GetNumber(components[2]) is { } blue:
                return ToDrawingColor(red, green, blue);
            // CMYK is mapped naively: each channel equals (1 - ink) * (1 - K). For example, C=0,
            // M=0, Y=0, K=1 gives black, and K=0.5 alone gives grey 128.
            case 4 when GetNumber(components[0]) is { } cyan
                        && GetNumber(components[1]) is { } magenta
                        && GetNumber(components[2]) is { } yellow
                        && GetNumber(components[3]) is { } black:
                return SubtractiveToDrawingColor(cyan, magenta, yellow, black);
        }

        return null;
    }

    private static Color ToDrawingColor(double r, double g, double b)
    {
        return Color.FromArgb(ToByte(r), ToByte(g), ToByte(b));
    }

    /// <summary>
    /// Converts subtractive CMYK components to an RGB colour.
    /// </summary>
    private static Color SubtractiveToDrawingColor(double cyan, double magenta, double yellow, double black)
    {
        return ToDrawingColor((1.0 - cyan) * (1.0 - black), (1.0 - magenta) * (1.0 - black), (1.0 - yellow) * (1.0 - black));
    }

    private static int ToByte(double value)
    {
        // Components outside 0 to 1 are clamped before scaling. For example, 0.5 gives 128 and 1.2
        // gives 255.
        return (int)Math.Round(Math.Clamp(value, 0.0, 1.0) * 255.0);
    }

    private static double? GetNumber(IToken token)
    {
        return token is NumericToken n ? n.Data : null;
    }

    /// <summary>
    /// Whether the subpath forms an axis-aligned box of at least 3 by 3 units.
    /// </summary>
    /// <returns><c>true</c> with the box if it does, otherwise <c>false</c>.</returns>
    private static bool TryGetBox(PdfSubpath subpath, out PdfRectangle box)
    {
        box = default;

        // A subpath drawn with the re operator gives its rectangle directly

        PdfRectangle rectangle;

        // A rectangle drawn with re but not recoverable as a rectangle is rejected rather than
        // reconstructed from its commands.
        if (subpath.IsDrawnAsRectangle)
        {
            var drawnRectangle = subpath.GetDrawnRectangle();

            if (drawnRectangle is { } drawn)
            {
                rectangle = drawn;
            }
            else
            {
                return false;
            }
        }
        else if (!TryGetRectangle(subpath, out rectangle))
        {
            // If it doesn't have a rectangle, then it can't be checked with accuracy
            return false;
        }

        // Only axis-aligned boxes that are not thin lines count as fills.
        if (!HasAxisEdges(rectangle) || rectangle.Width < 3 || rectangle.Height < 3)
        {
            return false;
        }

        box = rectangle;
        return true;
    }

    /// <summary>
    /// Whether the edges of the rectangle are horizontal or vertical.
    /// </summary>
    /// <remarks>Rotations within one degree of a multiple of 90 count as axis-aligned.</remarks>
    private static bool HasAxisEdges(PdfRectangle rectangle)
    {
        double rotationMod90 = Math.Abs(rectangle.Rotation) % 90;
        // For example, a rotation of 0.5 or 179.6 degrees counts as axis-aligned, while 45 does
        // not.
        return rotationMod90 < 1 || rotationMod90 > 89;
    }

    /// <summary>
    /// Extracts a closed axis-aligned rectangle from a vector subpath of moves and lines.
    /// </summary>
    private static bool TryGetRectangle(PdfSubpath subpath, out PdfRectangle box)
    {
        box = default;

        var points = new List<PdfPoint>();

        foreach (var command in subpath.Commands)
        {
            switch (command)
            {
                case PdfSubpath.Move move :
                    points.Add(move.Location);
                    break;
                case PdfSubpath.Line line:
                    points.Add(line.To);
                    break;
                case PdfSubpath.Close:
                    break;
                default :
                    // Curves and any other commands cannot form a rectangle, so the whole subpath
                    // is rejected.
                    return false;
            }
        }

        // A subpath that returns to its start with an explicit line gives five points. The
        // repeated closing point is dropped so that four corners remain.
        if (points.Count == 5 && SamePoint(points[0], points[4]))
        {
            points.RemoveAt(4);
        }

        if (points.Count != 4)
        {
            return false;
        }

        // Every edge must be drawn along one axis.
        for (int i = 0; i < 4; i++)
        {
            var current = points[i];
            var next = points[(i + 1) % 4];

            bool horizontal = Same(current.Y, next.Y);
            bool vertical = Same(current.X, next.X);

            // An edge that is both horizontal and vertical has zero length. An edge that is
            // neither is diagonal. Either case rejects the shape.
            if (horizontal == vertical)
            {
                return false;
            }
        }

        double left = points.Min(p => p.X);
        double right = points.Max(p => p.X);
        double bottom = points.Min(p => p.Y);
        double top = points.Max(p => p.Y);

        box = new PdfRectangle(left, bottom, right, top);
        return true;
    }

    private static bool Same(double a, double b)
    {
        // Coordinates closer than 0.01 units count as equal, which absorbs rounding in transformed
        // points.
        return Math.Abs(a - b) < 0.01;
    }

    private static bool SamePoint(PdfPoint a, PdfPoint b)
    {
        return Same(a.X, b.X) && Same(a.Y, b.Y);
    }

    private static bool ContainsUnverifiableFill(Page page)
    {
        foreach (PdfPath path in page.Paths)
        {
            if (path.IsFilled && !path.IsClipping && IsBlack(ToColor(path.FillColor)))
            {
                foreach (PdfSubpath subpath in path)
                {
                    // Uses the same box rules as GetPathFills, so the check is marked incomplete
                    // only for fills that would have been tested.
                    if (TryGetBox(subpath, out _))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private static bool IsInside(PdfRectangle box, PdfRectangle letter)
    {
        double centerX = (letter.Left + letter.Right) / 2;
        double centerY = (letter.Bottom + letter.Top) / 2;

        // Only the letter's centre is tested, so a box that covers half a glyph or less leaves it
        // visible. Min and Max accept boxes whose corners are given in either order.
        return centerX >= Math.Min(box.Left, box.Right) &&
               centerX <= Math.Max(box.Left, box.Right) &&
               centerY >= Math.Min(box.Bottom, box.Top) &&
               centerY <= Math.Max(box.Bottom, box.Top);
    }

    /// <summary>
    /// A filled closed box in the page content stream, with the number of text showing operations drawn before it.
    /// </summary>
    private readonly record struct RectFill(PdfRectangle Box, Color? Fill, int TextShownBefore);
}
