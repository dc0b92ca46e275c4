using Lornetec.Bind.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Filters;
using UglyToad.PdfPig.Geometry;
using UglyToad.PdfPig.Graphics;
using UglyToad.PdfPig.Graphics.Colors;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Graphics.Operations.TextShowing;
using UglyToad.PdfPig.Parser;
using UglyToad.PdfPig.PdfFonts;
using UglyToad.PdfPig.Tokenization.Scanner;
using UglyToad.PdfPig.Tokens;
using PdfPoint = UglyToad.PdfPig.Core.PdfPoint;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Walks one page's content the way PdfPig does for its letters, and records for every glyph where
/// it sits in the content: the stream (page or form) and operator that shows it, the TJ element and
/// the bytes of its code, the advance a TJ number must stand in for when it goes, its user-space
/// box, and why it is not seen when it is not. Images drawn are listed with the operator that
/// draws them, and areas no glyph or image edit can account for (shadings, pattern fills) become
/// hazards.
/// </summary>
internal sealed class LetterMapProcessor : BaseStreamProcessor<IReadOnlyList<MappedGlyph>>
{
    private readonly TransformationMatrix toUser;
    private readonly CropBox? cropBox;
    private readonly List<MappedGlyph> glyphs = [];
    private readonly List<(string? ByState, double[]? Rgb, int Before)> seen = [];
    private readonly List<Unseen.Paint> paints = [];
    private readonly List<MappedImage> images = [];
    private readonly List<Hazard> hazards = [];
    private readonly Stack<(bool Off, ReplacementText? Text)> marked = new();
    private readonly Stack<(Box? Clip, bool Shaped)> clips = new();
    private readonly List<PdfPoint> path = [];
    private bool pathIsRectangle;
    private Box? clip;
    private bool clipShaped;

    private ContentFrame frame;
    private int op = -1;
    private ContentFrame? textFrame;
    private int textOp = -1;
    private int[] strings = [];
    private int element;
    private long codeEnd;
    private NameToken? xObjectName;

    public LetterMapProcessor(
        ContentFrame frame,
        int pageNumber,
        IResourceStore resourceStore,
        IPdfTokenScanner pdfScanner,
        IPageContentParser pageContentParser,
        ILookupFilterProvider filterProvider,
        CropBox? cropBox,
        UserSpaceUnit userSpaceUnit,
        PageRotationDegrees rotation,
        TransformationMatrix initialMatrix,
        ParsingOptions parsingOptions)
        : base(pageNumber, resourceStore, pdfScanner, pageContentParser, filterProvider, cropBox!, userSpaceUnit,
            rotation, initialMatrix, parsingOptions)
    {
        this.frame = frame;
        this.cropBox = cropBox;
        // PdfPig lays the page out from the initial matrix (crop box origin, /Rotate); undoing it
        // gives user space, where plans, rects and quads live.
        toUser = initialMatrix.Inverse();
    }

    public IReadOnlyList<MappedImage> Images => images;

    public IReadOnlyList<Hazard> Hazards => hazards;

    public override IReadOnlyList<MappedGlyph> Process(int pageNumberCurrent, IReadOnlyList<IGraphicsStateOperation> operations)
    {
        CloneAllStates();
        ProcessOperations(operations);
        // Paints after a glyph are known only once the page is walked.
        for (int i = 0; i < glyphs.Count; i++)
        {
            var (byState, rgb, before) = seen[i];
            string? why = byState ?? Unseen.ByPaints(glyphs[i].Box, rgb, before, paints);
            if (why is not null) glyphs[i] = glyphs[i] with { UnseenBecause = why };
        }
        return glyphs;
    }

    /// <summary>Operator indexes count the operators of the stream being walked; a stream's operators
    /// are recorded on its frame the first time it is walked.</summary>
    protected override void ProcessOperations(IReadOnlyList<IGraphicsStateOperation> operations)
    {
        if (frame.Ops.Count == 0) frame.Ops = operations;
        int saved = op;
        for (int i = 0; i < operations.Count; i++)
        {
            op = i;
            operations[i].Run(this);
        }
        op = saved;
    }

    public override void PushState()
    {
        base.PushState();
        clips.Push((clip, clipShaped));
    }

    public override void PopState()
    {
        base.PopState();
        if (clips.TryPop(out var c)) (clip, clipShaped) = c;
    }

    // ---- text ----

    /// <summary>
    /// Places the next glyph in its operator's strings: a new show operator starts at its first
    /// string, and a string whose bytes are all read hands on to the next non-empty string element
    /// of a TJ array.
    /// </summary>
    private void Locate()
    {
        if (!ReferenceEquals(textFrame, frame) || textOp != op)
        {
            (textFrame, textOp) = (frame, op);
            strings = frame.Ops[op] switch
            {
                ShowTextsWithPositioning tj => [.. tj.Array.Select<IToken, int>(t => t switch
                {
                    HexToken h => h.Bytes.ToArray().Length,
                    StringToken st => st.GetBytes().Length,
                    _ => -1,
                })],
                ShowText t => [Length(t.Text, t.Bytes)],
                MoveToNextLineShowText t => [Length(t.Text, t.Bytes)],
                MoveToNextLineShowTextWithSpacing t => [Length(t.Text, t.Bytes)],
                _ => [],
            };
            element = -1;
            codeEnd = long.MaxValue;
        }
        if (element < 0 || codeEnd >= strings[element])
        {
            do element++; while (element < strings.Length && strings[element] <= 0);
            codeEnd = 0;
        }
    }

    private static int Length(string? text, ReadOnlyMemory<byte> bytes) => text?.Length ?? bytes.Length;

    public override void RenderGlyph(IFont font, CurrentGraphicsState currentState, double fontSize, double pointSize,
        int code, string unicode, long currentOffset, in TransformationMatrix renderingMatrix,
        in TransformationMatrix textMatrix, in TransformationMatrix transformationMatrix,
        CharacterBoundingBox characterBoundingBox)
    {
        Locate();
        // The reader's offset after a code is where the next code starts, so the code's bytes run
        // from the previous offset to this one.
        int start = (int)codeEnd;
        int length = (int)(currentOffset - codeEnd);
        codeEnd = currentOffset;

        var textToPage = renderingMatrix.Multiply(textMatrix).Multiply(transformationMatrix);
        var textToUser = textToPage.Multiply(toUser);
        var bounds = characterBoundingBox.GlyphBounds;
        var origin = textToPage.Transform(new PdfPoint(0, 0));
        var box = GlyphShape.ToQuad(textToUser, bounds);
        // Ink may stray past the nominal box; an em around it is where the outline test looks.
        var reach = GlyphShape.ToQuad(textToUser, new PdfRectangle(
            Math.Min(0, bounds.Left) - 1, Math.Min(-1, bounds.Bottom - 1),
            Math.Max(characterBoundingBox.Width, bounds.Right) + 1, Math.Max(2, bounds.Top + 1)));

        var fontState = currentState.FontState;
        double scaling = fontState.HorizontalScaling / 100.0;
        // Word spacing applies to a single-byte code 32 only, as in the show operator.
        double spacing = fontState.CharacterSpacing + (code == 32 && length == 1 ? fontState.WordSpacing : 0);
        // The TJ number that moves the pen as far as the glyph did; none exists without a size.
        double kern = fontSize == 0 || scaling == 0
            ? double.NaN
            : -(characterBoundingBox.Width * 1000 + spacing * 1000 / fontSize);

        var replacements = marked.Select(m => m.Text).OfType<ReplacementText>().Reverse().ToList();
        bool type3 = font.GetType().Name == "Type3Font";
        var glyph = new MappedGlyph(frame, op, element, start, length, box, kern, unicode, TextSequence, origin,
            replacements, new GlyphShape(font, code, textToUser, type3 ? bounds : null), reach);
        glyphs.Add(glyph);

        string? byState = marked.Any(m => m.Off)
            ? Unseen.OffLayer
            : Unseen.ByState(currentState, currentState.SoftMask is not null,
                clip is { } c ? (c.X0, c.Y0, c.X1, c.Y1) : null, clipShaped, box);
        seen.Add((byState, Unseen.TextRgb(currentState), paints.Count));
    }

    // ---- marked content ----

    public override void BeginMarkedContent(NameToken name, NameToken propertyDictionaryName, DictionaryToken properties)
    {
        var dict = properties ?? (propertyDictionaryName is null ? null
            : ResourceStore.GetMarkedContentPropertiesDictionary(propertyDictionaryName));
        bool off = name.Data == "OC" && OptionalLayers.IsOff(PdfScanner, dict);
        var text = dict is not null && ReplacementText.Keys.Any(k => dict.Data.ContainsKey(k))
            ? new ReplacementText(frame, op, properties is null)
            : null;
        marked.Push((off, text));
    }

    public override void EndMarkedContent()
    {
        marked.TryPop(out _);
    }

    // ---- images ----

    public override void ApplyXObject(NameToken xObjectName)
    {
        this.xObjectName = xObjectName;
        try { base.ApplyXObject(xObjectName); }
        finally { this.xObjectName = null; }
    }

    protected override void RenderXObjectImage(XObjectContentRecord xObjectContentRecord)
    {
        IndirectReference? reference = xObjectName is { } name && ResourceStore.TryGetXObjectReference(name, out var r)
            ? r : null;
        var unitToUser = Affine.Of(xObjectContentRecord.AppliedTransformation.Multiply(toUser));
        images.Add(new MappedImage(frame, op, reference, null, unitToUser));
        PaintImage(unitToUser, xObjectContentRecord.Stream.StreamDictionary);
    }

    protected override void RenderInlineImage(InlineImage inlineImage)
    {
        var unitToUser = Affine.Of(CurrentTransformationMatrix.Multiply(toUser));
        // A named colour space reads from the resources, which the redactor will not have.
        IToken? colorSpace = null;
        if ((inlineImage.ImageDictionary.Data.GetValueOrDefault("CS") ?? inlineImage.ImageDictionary.Data.GetValueOrDefault("ColorSpace"))
            is NameToken csName && ResourceStore.TryGetNamedColorSpace(csName, out var named))
            colorSpace = named.Data;
        images.Add(new MappedImage(frame, op, null, inlineImage, unitToUser, colorSpace));
        PaintImage(unitToUser, inlineImage.ImageDictionary);
    }

    private void PaintImage(Affine unitToUser, DictionaryToken dict)
    {
        var q = unitToUser.UnitSquare();
        var (x0, y0, x1, y1) = GlyphHitTest.Bounds(q);
        var state = GetCurrentState();
        // Only an image with neither mask nor transparency hides what is under it.
        bool opaque = !dict.Data.ContainsKey("SMask") && !dict.Data.ContainsKey("Mask") && !ImageCodec.IsImageMask(dict)
            && state.SoftMask is null && state.AlphaConstantNonStroking >= 1;
        paints.Add(new Unseen.Paint(x0, y0, x1, y1, null, opaque) { Image = true });
    }

    // ---- forms ----

    protected override void ProcessFormXObject(StreamToken formStream, NameToken xObjectName)
    {
        IndirectReference? reference = ResourceStore.TryGetXObjectReference(xObjectName, out var r) ? r : null;
        var child = new ContentFrame(frame, op, xObjectName.Data, reference,
            formStream.Decode(FilterProvider, PdfScanner), formStream.StreamDictionary.ContainsKey(NameToken.Resources));
        frame.Children.Add(child);
        var (parent, parentOp) = (frame, op);
        frame = child;
        try { base.ProcessFormXObject(formStream, xObjectName); }
        finally { (frame, op) = (parent, parentOp); }
    }

    // ---- paths ----

    private void Add(double x, double y)
    {
        var p = CurrentTransformationMatrix.Multiply(toUser).Transform(new PdfPoint(x, y));
        path.Add(p);
    }

    public override void BeginSubpath() { }

    public override PdfPoint? CloseSubpath() => path.Count > 0 ? path[^1] : null;

    public override void MoveTo(double x, double y)
    {
        pathIsRectangle = false;
        Add(x, y);
    }

    public override void LineTo(double x, double y)
    {
        pathIsRectangle = false;
        Add(x, y);
    }

    public override void BezierCurveTo(double x2, double y2, double x3, double y3)
    {
        // The hull of a curve holds the curve.
        pathIsRectangle = false;
        Add(x2, y2);
        Add(x3, y3);
    }

    public override void BezierCurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
    {
        pathIsRectangle = false;
        Add(x1, y1);
        Add(x2, y2);
        Add(x3, y3);
    }

    public override void Rectangle(double x, double y, double width, double height)
    {
        // Only a path that is one rectangle, its sides along the user-space axes, fills exactly its
        // bounds.
        var m = CurrentTransformationMatrix.Multiply(toUser);
        pathIsRectangle = path.Count == 0
            && ((Math.Abs(m.B) < 1e-9 && Math.Abs(m.C) < 1e-9) || (Math.Abs(m.A) < 1e-9 && Math.Abs(m.D) < 1e-9));
        Add(x, y);
        Add(x + width, y);
        Add(x + width, y + height);
        Add(x, y + height);
    }

    public override void ClosePath() { }

    public override void EndPath() => ClearPath();

    public override void StrokePath(bool close) => Paint(fill: false, stroke: true);

    public override void FillPath(FillingRule fillingRule, bool close) => Paint(fill: true, stroke: false);

    public override void FillStrokePath(FillingRule fillingRule, bool close) => Paint(fill: true, stroke: true);

    public override void ModifyClippingIntersect(FillingRule clippingRule)
    {
        if (path.Count == 0) return;
        var b = Box.Of(path.Select(p => new Clipper2Lib.PointD(p.X, p.Y)));
        clipShaped |= !pathIsRectangle;
        clip = clip is { } c ? c.Intersect(b) : b;
    }

    protected override void ClipToRectangle(PdfRectangle rectangle, FillingRule clippingRule)
    {
        var m = CurrentTransformationMatrix.Multiply(toUser);
        var corners = new[] { rectangle.BottomLeft, rectangle.BottomRight, rectangle.TopRight, rectangle.TopLeft }
            .Select(p => m.Transform(p)).Select(p => new Clipper2Lib.PointD(p.X, p.Y));
        var b = Box.Of(corners);
        clip = clip is { } c ? c.Intersect(b) : b;
    }

    public override void PaintShading(NameToken shadingName)
    {
        // sh paints the whole clip, or the whole page without one.
        Box area = clip ?? PageBox();
        var quad = Quad.FromRect((float)area.X0, (float)area.Y0, (float)(area.X1 - area.X0), (float)(area.Y1 - area.Y0));
        hazards.Add(new Hazard("shading", quad));
        paints.Add(new Unseen.Paint(area.X0, area.Y0, area.X1, area.Y1, null, false));
    }

    private Box PageBox()
    {
        var r = cropBox?.Bounds ?? new PdfRectangle(0, 0, 0, 0);
        var corners = new[] { r.BottomLeft, r.BottomRight, r.TopRight, r.TopLeft }
            .Select(p => toUser.Transform(p)).Select(p => new Clipper2Lib.PointD(p.X, p.Y));
        return Box.Of(corners);
    }

    private void Paint(bool fill, bool stroke)
    {
        if (path.Count > 0)
        {
            var state = GetCurrentState();
            var b = Box.Of(path.Select(p => new Clipper2Lib.PointD(p.X, p.Y)));
            if (stroke)
            {
                double half = state.LineWidth / 2;
                b = new Box(b.X0 - half, b.Y0 - half, b.X1 + half, b.Y1 + half);
            }
            bool pattern = fill && state.ColorSpaceContext.CurrentNonStrokingColorSpace?.Type == ColorSpace.Pattern;
            if (pattern)
                hazards.Add(new Hazard("patternFill",
                    Quad.FromRect((float)b.X0, (float)b.Y0, (float)(b.X1 - b.X0), (float)(b.Y1 - b.Y0))));
            // A filled rectangle in an opaque colour hides what it covers; a stroke or any other
            // shape is only known to paint somewhere within its bounds.
            double[]? rgb = fill
                ? (pattern ? null : Unseen.Rgb(state.CurrentNonStrokingColor))
                : Unseen.Rgb(state.CurrentStrokingColor);
            bool opaque = fill && !pattern && pathIsRectangle && state.SoftMask is null && state.AlphaConstantNonStroking >= 1;
            paints.Add(new Unseen.Paint(b.X0, b.Y0, b.X1, b.Y1, rgb, opaque));
        }
        ClearPath();
    }

    private void ClearPath()
    {
        path.Clear();
        pathIsRectangle = false;
    }
}
