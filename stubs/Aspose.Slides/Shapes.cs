// Stand-in for Aspose.Slides (package not served): slides, shapes, text frames, paragraphs, portions
// and tables, each a view over the PresentationML element it was read from (DocumentFormat.OpenXml),
// so edits land in the package. Text positions (GetRect) are estimated from font sizes, since the
// stand-in has no text layout engine: one line per paragraph unless its text is wider than the frame,
// characters half the font size wide, lines 1.2 times the font size high.
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    /// <summary>
    /// Wraps PresentationML elements in Aspose.Slides-style objects. Slides, shapes, text frames,
    /// paragraphs, portions, table cells and charts each hold a reference to the element they were
    /// read from, so every setter edits that XML directly. The collections rebuild their wrapper
    /// lists from the current child elements on every access, so indexes always match the XML as it
    /// stands. Wrappers compare equal when they share the same element; table cells instead compare
    /// by table and their merge's first row and column. Each Slide records its package's owner
    /// Presentation in a weak table, so OwnerOf works only after a Slide has been built for that
    /// package. Most format objects receive a callback with a create flag, so property elements are
    /// added only when a value is written.
    /// </summary>
    public enum TextCapType { None, Small, All, NotDefined }

    public enum BulletType { None, Symbol, Numbered, Picture, NotDefined }

    public enum TextAnchorType { Top, Center, Bottom, Justified, Distributed, NotDefined }

    public interface ISlide : ISlideComponent
    {
        int SlideNumber { get; }
        uint SlideId { get; }
        IPresentation Presentation { get; }
        ILayoutSlide LayoutSlide { get; }
        IShapeCollection Shapes { get; }
        INotesSlideManager NotesSlideManager { get; }
        IBackground Background { get; }
    }

    public interface IBackground
    {
        BackgroundType Type { get; set; }
        IFillFormat FillFormat { get; }
    }

    /// <summary>p:bg of the slide: an own background is a p:bgPr (fill + effect list); a themed one follows the layout.</summary>
    internal sealed class Background(P.CommonSlideData data) : IBackground
    {
        public BackgroundType Type
        {
            get => data.Background?.BackgroundProperties is not null ? BackgroundType.OwnBackground : BackgroundType.Themed;
            set
            {
                if (value == Type) return;
                data.Background?.Remove();
                if (value != BackgroundType.OwnBackground) return;
                data.PrependChild(new P.Background(new P.BackgroundProperties(new A.NoFill(), new A.EffectList())));
            }
        }

        public IFillFormat FillFormat => new FillFormat(create =>
        {
            if (create) Type = BackgroundType.OwnBackground;
            return data.Background?.BackgroundProperties;
        });
    }

    internal sealed class Slide : ISlide
    {
        private static readonly ConditionalWeakTable<OpenXmlPackage, Presentation> Owners = new();

        internal Slide(Presentation owner, SlidePart part, P.SlideId id)
        {
            Owner = owner;
            Part = part;
            Id = id;
            Owners.AddOrUpdate(part.OpenXmlPackage, owner);
        }

        internal static Presentation OwnerOf(OpenXmlPart part) =>
            Owners.TryGetValue(part.OpenXmlPackage, out var owner) ? owner : throw new PptxException("The part belongs to no open presentation.");

        internal Presentation Owner { get; }
        internal SlidePart Part { get; }
        internal P.SlideId Id { get; }

        public uint SlideId => Id.Id!.Value;
        public IPresentation Presentation => Owner;
        public int SlideNumber => Owner.Part.Presentation.SlideIdList!.Elements<P.SlideId>().ToList().IndexOf(Id) + Owner.FirstSlideNumber;
        public ILayoutSlide LayoutSlide => new LayoutSlide(Part.SlideLayoutPart!);
        public IShapeCollection Shapes => new ShapeCollection(this, Part.Slide.CommonSlideData!.ShapeTree!);
        public INotesSlideManager NotesSlideManager => new NotesSlideManager(Part);
        public IBackground Background => new Background(Part.Slide.CommonSlideData!);

        public override bool Equals(object obj) => obj is Slide s && s.Part == Part;
        public override int GetHashCode() => Part.GetHashCode();
    }

    public interface IShapeCollection : IEnumerable<IShape>
    {
        int Count { get; }
        IShape this[int index] { get; }
        void Remove(IShape shape);
        void Reorder(int index, IShape shape);
        IShape InsertClone(int index, IShape sourceShape, float x, float y, float width, float height);
        IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height);
        IAutoShape InsertAutoShape(int index, ShapeType shapeType, float x, float y, float width, float height);
        IConnector AddConnector(ShapeType shapeType, float x, float y, float width, float height);
    }

    public interface IConnector : IShape
    {
        IShape StartShapeConnectedTo { get; set; }
        IShape EndShapeConnectedTo { get; set; }
    }

    internal sealed class ShapeCollection(Slide slide, OpenXmlCompositeElement tree) : IShapeCollection
    {
        private List<IShape> Items() => tree.ChildElements.Select(e => Shape.Wrap(slide, e)).Where(s => s is not null).ToList()!;
        public int Count => Items().Count;
        public IShape this[int index] => Items()[index];
        public IEnumerator<IShape> GetEnumerator() => Items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Remove(IShape shape) => ((Shape)shape).Element.Remove();

        /// <summary>Puts the element before the shape now at <paramref name="index"/>, or last.</summary>
        private void Place(int index, OpenXmlElement element)
        {
            var items = Items();
            if (index < items.Count) ((Shape)items[index]).Element.InsertBeforeSelf(element);
            else if (tree.GetFirstChild<P.ExtensionListWithModification>() is { } ext) ext.InsertBeforeSelf(element);
            else tree.AppendChild(element);
        }

        public void Reorder(int index, IShape shape)
        {
            var element = ((Shape)shape).Element;
            element.Remove();
            Place(index, element);
        }

        private uint NextId() =>
            slide.Part.Slide.Descendants<P.NonVisualDrawingProperties>().Select(p => p.Id?.Value ?? 0).DefaultIfEmpty(1u).Max() + 1;

        /// <summary>
        /// Copies the shape's XML under a new id; pictures and charts it links to are linked (or, from another
        /// presentation, copied) into this slide's part.
        /// </summary>
        public IShape InsertClone(int index, IShape sourceShape, float x, float y, float width, float height)
        {
            var source = (Shape)sourceShape;
            var clone = source.Element.CloneNode(true);
            foreach (var nv in clone.Descendants<P.NonVisualDrawingProperties>()) nv.Id = NextId() + (uint)clone.Descendants<P.NonVisualDrawingProperties>().ToList().IndexOf(nv);
            if (!ReferenceEquals(source.SlideOf.Part, slide.Part))
            {
                foreach (var element in clone.Descendants().ToList())
                {
                    foreach (var attribute in element.GetAttributes().Where(a => a.NamespaceUri == Package.RelationshipsNamespace).ToList())
                    {
                        if (!source.SlideOf.Part.TryGetPartById(attribute.Value!, out var linked)) continue;
                        var added = slide.Part.AddPart(linked);
                        element.SetAttribute(new OpenXmlAttribute(attribute.Prefix, attribute.LocalName, attribute.NamespaceUri, slide.Part.GetIdOfPart(added)));
                    }
                }
            }

            Place(index, clone);
            var shape = Shape.Wrap(slide, clone);
            if (shape is Shape own && own.HasTransform)
            {
                shape.X = x;
                shape.Y = y;
                shape.Width = width;
                shape.Height = height;
            }

            return shape;
        }

        public IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height) =>
            InsertAutoShape(Count, shapeType, x, y, width, height);

        public IAutoShape InsertAutoShape(int index, ShapeType shapeType, float x, float y, float width, float height)
        {
            var id = NextId();
            var shape = new P.Shape(
                new P.NonVisualShapeProperties(
                    new P.NonVisualDrawingProperties { Id = id, Name = $"{shapeType} {id}" },
                    new P.NonVisualShapeDrawingProperties(),
                    new P.ApplicationNonVisualDrawingProperties()),
                new P.ShapeProperties(Shape.NewTransform(x, y, width, height), Shape.Geometry(shapeType)),
                new P.TextBody(new A.BodyProperties { Anchor = A.TextAnchoringTypeValues.Center }, new A.ListStyle(), new A.Paragraph()));
            Place(index, shape);
            return (IAutoShape)Shape.Wrap(slide, shape);
        }

        public IConnector AddConnector(ShapeType shapeType, float x, float y, float width, float height)
        {
            var id = NextId();
            var connector = new P.ConnectionShape(
                new P.NonVisualConnectionShapeProperties(
                    new P.NonVisualDrawingProperties { Id = id, Name = $"Connector {id}" },
                    new P.NonVisualConnectorShapeDrawingProperties(),
                    new P.ApplicationNonVisualDrawingProperties()),
                new P.ShapeProperties(Shape.NewTransform(x, y, width, height), Shape.Geometry(shapeType)));
            Place(Count, connector);
            return (IConnector)Shape.Wrap(slide, connector);
        }
    }

    public interface IShapeFrame
    {
        RectangleF Rectangle { get; }
        float X { get; }
        float Y { get; }
        float Width { get; }
        float Height { get; }
        NullableBool FlipH { get; }
        NullableBool FlipV { get; }
        float Rotation { get; }
    }

    public class ShapeFrame : IShapeFrame
    {
        public ShapeFrame(float x, float y, float width, float height, NullableBool flipH, NullableBool flipV, float rotation)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            FlipH = flipH;
            FlipV = flipV;
            Rotation = rotation;
        }

        public RectangleF Rectangle => new(X, Y, Width, Height);
        public float X { get; }
        public float Y { get; }
        public float Width { get; }
        public float Height { get; }
        public NullableBool FlipH { get; }
        public NullableBool FlipV { get; }
        public float Rotation { get; }
    }

    public interface IShape : ISlideComponent
    {
        float X { get; set; }
        float Y { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        string Name { get; }
        uint UniqueId { get; }
        IShapeFrame Frame { get; set; }
        bool Hidden { get; set; }
        ISlide Slide { get; }
        float Rotation { get; set; }
        int ZOrderPosition { get; }
        IPlaceholder Placeholder { get; }
        IFillFormat FillFormat { get; }
        ILineFormat LineFormat { get; }
    }

    public interface IGraphicalObject : IShape { }

    public interface IAutoShape : IShape
    {
        ITextFrame TextFrame { get; }
        ITextFrame AddTextFrame(string text);
        IAdjustValueCollection Adjustments { get; }
        IEffectFormat EffectFormat { get; }
        IImage GetImage();
    }

    internal class Shape : IShape
    {
        internal Shape(Slide slide, OpenXmlElement element)
        {
            SlideOf = slide;
            Element = element;
        }

        internal Slide SlideOf { get; }
        internal OpenXmlElement Element { get; }

        internal static IShape Wrap(Slide slide, OpenXmlElement element) => element switch
        {
            P.Shape sp => new AutoShape(slide, sp),
            P.GraphicFrame gf when gf.Descendants<A.Table>().Any() => new Table(slide, gf),
            P.GraphicFrame gf when gf.Descendants<DocumentFormat.OpenXml.Drawing.Charts.ChartReference>().Any() => new Charts.Chart(slide, gf),
            P.GraphicFrame gf when gf.Descendants<DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds>().Any() => new SmartArt.SmartArt(slide, gf),
            P.GraphicFrame gf => new Shape(slide, gf),
            P.Picture pic => new PictureFrame(slide, pic),
            P.GroupShape grp => new GroupShape(slide, grp),
            P.ConnectionShape cxn => new Connector(slide, cxn),
            _ => null
        };

        private OpenXmlElement Transform =>
            (OpenXmlElement?)Element.Descendants<A.Transform2D>().FirstOrDefault()
            ?? Element.Descendants<P.Transform>().FirstOrDefault()
            ?? (OpenXmlElement?)Element.Descendants<A.TransformGroup>().FirstOrDefault();

        private (long X, long Y, long Cx, long Cy) Xfrm()
        {
            var t = Transform;
            var off = t?.GetFirstChild<A.Offset>();
            var ext = t?.GetFirstChild<A.Extents>();
            return (off?.X?.Value ?? 0, off?.Y?.Value ?? 0, ext?.Cx?.Value ?? 0, ext?.Cy?.Value ?? 0);
        }

        private void SetXfrm(Func<(long X, long Y, long Cx, long Cy), (long, long, long, long)> change)
        {
            var t = Transform ?? throw new PptxException("The shape has no position of its own.");
            var (x, y, cx, cy) = change(Xfrm());
            var off = t.GetFirstChild<A.Offset>() ?? t.AppendChild(new A.Offset());
            var ext = t.GetFirstChild<A.Extents>() ?? t.AppendChild(new A.Extents());
            off.X = x;
            off.Y = y;
            ext.Cx = cx;
            ext.Cy = cy;
        }

        internal bool HasTransform => Transform is not null;

        internal static A.Transform2D NewTransform(float x, float y, float width, float height) =>
            new(new A.Offset { X = Emu(x), Y = Emu(y) }, new A.Extents { Cx = Emu(width), Cy = Emu(height) });

        internal static A.PresetGeometry Geometry(ShapeType type) => new(new A.AdjustValueList())
        {
            Preset = type switch
            {
                ShapeType.Line => A.ShapeTypeValues.Line,
                ShapeType.StraightConnector1 => A.ShapeTypeValues.StraightConnector1,
                ShapeType.RoundCornerRectangle => A.ShapeTypeValues.RoundRectangle,
                ShapeType.Ellipse => A.ShapeTypeValues.Ellipse,
                ShapeType.Triangle => A.ShapeTypeValues.Triangle,
                ShapeType.RightTriangle => A.ShapeTypeValues.RightTriangle,
                ShapeType.Diamond => A.ShapeTypeValues.Diamond,
                _ => A.ShapeTypeValues.Rectangle
            }
        };

        /// <summary>Hidden shapes carry hidden="1" on their p:cNvPr.</summary>
        public bool Hidden
        {
            get => Nv?.Hidden?.Value == true;
            set => Nv!.Hidden = value ? true : null;
        }

        private static float Pt(long emu) => (float)(emu / Package.EmuPerPoint);
        private static long Emu(float pt) => (long)Math.Round(pt * Package.EmuPerPoint);

        public float X { get => Pt(Xfrm().X); set => SetXfrm(x => (Emu(value), x.Y, x.Cx, x.Cy)); }
        public float Y { get => Pt(Xfrm().Y); set => SetXfrm(x => (x.X, Emu(value), x.Cx, x.Cy)); }
        public float Width { get => Pt(Xfrm().Cx); set => SetXfrm(x => (x.X, x.Y, Emu(value), x.Cy)); }
        public float Height { get => Pt(Xfrm().Cy); set => SetXfrm(x => (x.X, x.Y, x.Cx, Emu(value))); }

        private P.NonVisualDrawingProperties? Nv => Element.Descendants<P.NonVisualDrawingProperties>().FirstOrDefault();
        public string Name => Nv?.Name?.Value ?? string.Empty;
        public uint UniqueId => Nv?.Id?.Value ?? 0;
        public ISlide Slide => SlideOf;

        private static NullableBool Flag(BooleanValue value) => value?.Value == true ? NullableBool.True : NullableBool.False;

        /// <summary>Setting the frame writes position, size, flips and rotation to the shape's a:xfrm.</summary>
        public IShapeFrame Frame
        {
            get
            {
                var t = Transform;
                return new ShapeFrame(X, Y, Width, Height, Flag(t?.GetAttributes().Any(a => a.LocalName == "flipH" && a.Value is "1" or "true") == true),
                    Flag(t?.GetAttributes().Any(a => a.LocalName == "flipV" && a.Value is "1" or "true") == true), Rotation);
            }
            set
            {
                SetXfrm(_ => (Emu(value.X), Emu(value.Y), Emu(value.Width), Emu(value.Height)));
                var t = Transform;
                foreach (var (name, flag) in new[] { ("flipH", value.FlipH), ("flipV", value.FlipV) })
                {
                    if (flag == NullableBool.NotDefined) continue;
                    if (flag == NullableBool.True) t.SetAttribute(new OpenXmlAttribute(name, string.Empty, "1"));
                    else if (t.GetAttributes().Any(a => a.LocalName == name)) t.RemoveAttribute(name, string.Empty);
                }

                Rotation = value.Rotation;
            }
        }

        /// <summary>Degrees clockwise; a:xfrm stores 60000ths of a degree.</summary>
        public float Rotation
        {
            get => Transform?.GetAttributes().FirstOrDefault(a => a.LocalName == "rot").Value is { } rot ? int.Parse(rot) / 60000f : 0f;
            set
            {
                var t = Transform ?? throw new PptxException("The shape has no position of its own.");
                if (value == 0) { if (t.GetAttributes().Any(a => a.LocalName == "rot")) t.RemoveAttribute("rot", string.Empty); }
                else t.SetAttribute(new OpenXmlAttribute("rot", string.Empty, ((int)Math.Round(value * 60000)).ToString()));
            }
        }

        /// <summary>Position among the shapes of the tree the shape sits in, back to front.</summary>
        public int ZOrderPosition => Element.Parent?.ChildElements.Where(e => e is P.Shape or P.GraphicFrame or P.Picture or P.GroupShape or P.ConnectionShape).ToList().IndexOf(Element) ?? -1;

        public IPlaceholder Placeholder =>
            Element.Descendants<P.PlaceholderShape>().FirstOrDefault() is { } ph ? new Placeholder(ph) : null;

        /// <summary>p:spPr (p:grpSpPr for groups); graphic frames have none and report no fill or line.</summary>
        internal OpenXmlCompositeElement ShapeProperties =>
            Element.ChildElements.FirstOrDefault(c => c is P.ShapeProperties or P.GroupShapeProperties or DocumentFormat.OpenXml.Office.Drawing.ShapeProperties) as OpenXmlCompositeElement;

        public IFillFormat FillFormat => ShapeProperties is null ? null : new FillFormat(_ => ShapeProperties);
        public ILineFormat LineFormat => ShapeProperties is null || Element is P.GroupShape ? null : new LineFormat(_ => ShapeProperties);

        public override bool Equals(object obj) => obj is Shape s && ReferenceEquals(s.Element, Element);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(Element);

    }

    internal sealed class Connector(Slide slide, P.ConnectionShape connector) : Shape(slide, connector), IConnector
    {
        private P.NonVisualConnectorShapeDrawingProperties Ends =>
            connector.NonVisualConnectionShapeProperties!.NonVisualConnectorShapeDrawingProperties!;

        /// <summary>Ends are glued to connection site 0 of the target shape (a:stCxn / a:endCxn).</summary>
        public IShape StartShapeConnectedTo
        {
            get => Ends.StartConnection?.Id?.Value is uint id ? Slide.Shapes.FirstOrDefault(s => s.UniqueId == id) : null;
            set
            {
                Ends.StartConnection?.Remove();
                if (value is not null) Ends.PrependChild(new A.StartConnection { Id = value.UniqueId, Index = 0 });
            }
        }

        public IShape EndShapeConnectedTo
        {
            get => Ends.EndConnection?.Id?.Value is uint id ? Slide.Shapes.FirstOrDefault(s => s.UniqueId == id) : null;
            set
            {
                Ends.EndConnection?.Remove();
                if (value is not null)
                {
                    var end = new A.EndConnection { Id = value.UniqueId, Index = 0 };
                    if (Ends.StartConnection is { } start) start.InsertAfterSelf(end);
                    else Ends.PrependChild(end);
                }
            }
        }
    }

    internal sealed class GroupShape(Slide slide, P.GroupShape group) : Shape(slide, group), IGroupShape
    {
        public IShapeCollection Shapes => new ShapeCollection(slide, group);
    }

    internal sealed class PictureFrame(Slide slide, P.Picture picture) : Shape(slide, picture), IPictureFrame
    {
        public IPictureFillFormat PictureFormat => new PictureFillFormat(() => picture.BlipFill);

        /// <summary>Drops the picture's link to its layout placeholder, keeping its own position.</summary>
        public void RemovePlaceholder() => picture.Descendants<P.PlaceholderShape>().FirstOrDefault()?.Remove();

        /// <summary>The preset geometry of the picture's p:spPr; NotDefined when it has none.</summary>
        public ShapeType ShapeType
        {
            get => picture.ShapeProperties?.GetFirstChild<A.PresetGeometry>() is not { } geometry ? ShapeType.NotDefined
                : geometry.Preset?.Value == A.ShapeTypeValues.Rectangle ? ShapeType.Rectangle : ShapeType.Other;
            set
            {
                var props = picture.ShapeProperties ??= new P.ShapeProperties();
                props.GetFirstChild<A.PresetGeometry>()?.Remove();
                props.GetFirstChild<A.CustomGeometry>()?.Remove();
                if (value == ShapeType.NotDefined) return;
                var geometry = Geometry(value);
                if (props.GetFirstChild<A.Transform2D>() is { } xfrm) xfrm.InsertAfterSelf(geometry);
                else props.PrependChild(geometry);
            }
        }
    }

    internal sealed class AutoShape(Slide slide, P.Shape shape) : Shape(slide, shape), IAutoShape
    {
        public ITextFrame TextFrame => shape.TextBody is null ? null : new TextFrame(shape.TextBody, this, null);

        /// <summary>Gives the shape a text body holding <paramref name="text"/> (one paragraph per line).</summary>
        public ITextFrame AddTextFrame(string text)
        {
            shape.TextBody ??= new P.TextBody(new A.BodyProperties(), new A.ListStyle(), new A.Paragraph());
            var frame = new TextFrame(shape.TextBody, this, null);
            frame.Text = text;
            return frame;
        }

        public IAdjustValueCollection Adjustments => new AdjustValueCollection(ShapeProperties);
        public IEffectFormat EffectFormat => new EffectFormat(ShapeProperties);

        /// <summary>The stand-in has no renderer: the image is a blank bitmap of the shape's size.</summary>
        public IImage GetImage() => new Image(Math.Max(1, (int)Math.Ceiling(Width)), Math.Max(1, (int)Math.Ceiling(Height)));
    }

    public interface ITextFrame
    {
        IParagraphCollection Paragraphs { get; }
        string Text { get; set; }
        IShape ParentShape { get; }
        ICell ParentCell { get; }
        ISlide Slide { get; }
        ITextFrameFormat TextFrameFormat { get; }
    }

    internal sealed class TextFrame : ITextFrame
    {
        internal TextFrame(OpenXmlCompositeElement body, IShape? shape, ICell? cell)
        {
            Body = body;
            ParentShape = shape;
            ParentCell = cell;
        }

        internal OpenXmlCompositeElement Body { get; }
        public IShape ParentShape { get; }
        public ICell ParentCell { get; }
        public IParagraphCollection Paragraphs => new ParagraphCollection(this);
        /// <summary>Setting the text keeps the first run's formatting and writes one paragraph per line.</summary>
        public string Text
        {
            get => string.Join("\r", Paragraphs.Select(p => p.Text));
            set
            {
                var first = Body.Elements<A.Paragraph>().FirstOrDefault();
                var template = (A.Paragraph)first?.CloneNode(true) ?? new A.Paragraph();
                var run = template.Elements<A.Run>().FirstOrDefault()?.RunProperties?.CloneNode(true);
                foreach (var p in Body.Elements<A.Paragraph>().ToList()) p.Remove();
                foreach (var line in (value ?? string.Empty).Split('\r', '\n'))
                {
                    var paragraph = (A.Paragraph)template.CloneNode(false);
                    if (template.ParagraphProperties is { } pPr) paragraph.AppendChild(pPr.CloneNode(true));
                    var r = new A.Run();
                    if (run is not null) r.AppendChild(run.CloneNode(true));
                    r.AppendChild(new A.Text(line));
                    paragraph.AppendChild(r);
                    Body.AppendChild(paragraph);
                }
            }
        }

        public ISlide Slide => (ParentShape ?? ParentCell?.Table)?.Slide;
        public ITextFrameFormat TextFrameFormat => new TextFrameFormat(Body);

        internal float FrameWidth => ParentShape?.Width ?? (float?)ParentCell?.Width ?? 720;

        public override bool Equals(object obj) => obj is TextFrame t && ReferenceEquals(t.Body, Body);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(Body);
    }

    public interface IParagraphCollection : IEnumerable<IParagraph>
    {
        int Count { get; }
        IParagraph this[int index] { get; }
        int Add(IParagraph value);
        void Add(IParagraphCollection value);
        void Insert(int index, IParagraph value);
        void Clear();
    }

    internal sealed class ParagraphCollection(TextFrame frame) : IParagraphCollection
    {
        private List<IParagraph> Items() => frame.Body.Elements<A.Paragraph>().Select(p => (IParagraph)new Paragraph(frame, p)).ToList();
        public int Count => Items().Count;
        public IParagraph this[int index] => Items()[index];
        public IEnumerator<IParagraph> GetEnumerator() => Items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>A paragraph not yet in any frame joins this one; one already in a frame is copied.</summary>
        private A.Paragraph Take(IParagraph value)
        {
            var paragraph = (Paragraph)value;
            var element = paragraph.Element.Parent is null ? paragraph.Element : (A.Paragraph)paragraph.Element.CloneNode(true);
            if (ReferenceEquals(element, paragraph.Element)) paragraph.Frame = frame;
            return element;
        }

        public int Add(IParagraph value)
        {
            var last = frame.Body.Elements<A.Paragraph>().LastOrDefault();
            var element = Take(value);
            if (last is null) frame.Body.AppendChild(element);
            else last.InsertAfterSelf(element);
            return Count - 1;
        }

        public void Add(IParagraphCollection value)
        {
            foreach (var paragraph in value.ToList()) Add(paragraph);
        }

        public void Insert(int index, IParagraph value)
        {
            var items = frame.Body.Elements<A.Paragraph>().ToList();
            if (index >= items.Count) Add(value);
            else items[index].InsertBeforeSelf(Take(value));
        }

        public void Clear()
        {
            foreach (var p in frame.Body.Elements<A.Paragraph>().ToList()) p.Remove();
        }
    }

    public interface IBulletFormatEffectiveData
    {
        NumberedBulletStyle NumberedBulletStyle { get; }
        BulletType Type { get; }
        char Char { get; }
        string ActualBulletValue { get; }
    }

    public interface IParagraphFormatEffectiveData
    {
        IBulletFormatEffectiveData Bullet { get; }
        float Indent { get; }
        float Depth { get; }
    }

    public interface IParagraphFormat
    {
        IPortionFormat DefaultPortionFormat { get; }
        IBulletFormat Bullet { get; }
        IParagraphFormatEffectiveData GetEffective();
    }

    public interface IParagraph
    {
        IPortionCollection Portions { get; }
        string Text { get; }
        IParagraphFormat ParagraphFormat { get; }
        RectangleF GetRect();
    }

    public sealed class Paragraph : IParagraph, IParagraphFormat
    {
        internal Paragraph(TextFrame frame, A.Paragraph element)
        {
            Frame = frame;
            Element = element;
        }

        /// <summary>A copy of <paramref name="source"/> (a cloned a:p) that joins a frame when added to its paragraphs.</summary>
        public Paragraph(Paragraph source) : this(source.Frame, (A.Paragraph)source.Element.CloneNode(true))
        {
        }

        internal TextFrame Frame { get; set; }
        internal A.Paragraph Element { get; }

        public IPortionCollection Portions => new PortionCollection(this);
        public string Text => string.Concat(Portions.Select(p => p.Text));
        public IParagraphFormat ParagraphFormat => this;

        private A.ParagraphProperties Properties(bool create) =>
            Element.ParagraphProperties ?? (create ? Element.PrependChild(new A.ParagraphProperties()) : null);

        public IPortionFormat DefaultPortionFormat =>
            new PortionFormat(create => Properties(create) is { } p ? p.GetFirstChild<A.DefaultRunProperties>() ?? (create ? p.AppendChild(new A.DefaultRunProperties()) : null) : null, () => FontSize);

        public IBulletFormat Bullet => new BulletFormat(Properties);

        internal float FontSize =>
            Element.Descendants<A.RunProperties>().Select(r => r.FontSize?.Value).FirstOrDefault(v => v is not null) / 100f
            ?? Element.ParagraphProperties?.GetFirstChild<A.DefaultRunProperties>()?.FontSize?.Value / 100f
            ?? 18f;

        /// <summary>Lines this paragraph takes in its frame at the estimated character width.</summary>
        internal int Lines => Math.Max(1, (int)Math.Ceiling(Text.Length * FontSize * 0.5f / Math.Max(1, Frame.FrameWidth - 14.4f)));

        internal float Top =>
            3.6f + Frame.Body.Elements<A.Paragraph>().TakeWhile(p => !ReferenceEquals(p, Element))
                .Select(p => new Paragraph(Frame, p)).Sum(p => p.Lines * p.FontSize * 1.2f);

        public RectangleF GetRect() =>
            new(7.2f, Top, Math.Min(Frame.FrameWidth - 14.4f, Text.Length * FontSize * 0.5f), Lines * FontSize * 1.2f);

        public IParagraphFormatEffectiveData GetEffective() => new Effective(this);

        public override bool Equals(object obj) => obj is Paragraph p && ReferenceEquals(p.Element, Element);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(Element);

        /// <summary>Bullets are read from the paragraph's own properties, then the frame's list style for its level.</summary>
        private sealed class Effective(Paragraph paragraph) : IParagraphFormatEffectiveData, IBulletFormatEffectiveData
        {
            private int Level => paragraph.Element.ParagraphProperties?.Level?.Value ?? 0;

            private OpenXmlElement? BulletElement(OpenXmlElement? properties) =>
                properties?.ChildElements.FirstOrDefault(c => c is A.CharacterBullet or A.AutoNumberedBullet or A.NoBullet or A.PictureBullet);

            /// <summary>
            /// Only the paragraph's own a:pPr and this frame's a:lstStyle are consulted. Level 0
            /// maps to ElementAtOrDefault(1), the lvl1pPr that follows a:defPPr. Aspose.Slides also
            /// follows the layout and master text styles, so a bullet defined only there reads as
            /// BulletType.None here.
            /// </summary>
            private OpenXmlElement? Source =>
                BulletElement(paragraph.Element.ParagraphProperties)
                ?? BulletElement(paragraph.Frame.Body.GetFirstChild<A.ListStyle>()?.ChildElements.ElementAtOrDefault(Level + 1));

            public IBulletFormatEffectiveData Bullet => this;
            public float Depth => Level;

            public NumberedBulletStyle NumberedBulletStyle =>
                Source is A.AutoNumberedBullet auto && auto.Type?.InnerText is { } scheme
                    ? Enum.TryParse<NumberedBulletStyle>("Bullet" + scheme.Replace("Lc", "LC").Replace("Uc", "UC").Replace("ParenR", "ParenRight"), out var style) ? style : NumberedBulletStyle.Other
                    : NumberedBulletStyle.NotDefined;
            public float Indent => (paragraph.Element.ParagraphProperties?.Indent?.Value ?? 0) / (float)Package.EmuPerPoint;

            public BulletType Type => Source switch
            {
                A.CharacterBullet => BulletType.Symbol,
                A.AutoNumberedBullet => BulletType.Numbered,
                A.PictureBullet => BulletType.Picture,
                _ => BulletType.None
            };

            public char Char => Source is A.CharacterBullet c && !string.IsNullOrEmpty(c.Char?.Value) ? c.Char.Value[0] : '\0';

            /// <summary>Counts the preceding paragraphs of the frame numbered at the same level.</summary>
            public string ActualBulletValue
            {
                get
                {
                    if (Source is not A.AutoNumberedBullet auto) return null;
                    var start = auto.StartAt?.Value ?? 1;
                    var number = start;
                    foreach (var p in paragraph.Frame.Body.Elements<A.Paragraph>().TakeWhile(p => !ReferenceEquals(p, paragraph.Element)).Reverse())
                    {
                        var other = new Paragraph(paragraph.Frame, p);
                        var effective = new Effective(other);
                        if (effective.Level < Level) break;
                        if (effective.Level == Level)
                        {
                            if (effective.Type != BulletType.Numbered) break;
                            number++;
                        }
                    }

                    return Numbering.Format(auto.Type?.InnerText ?? "arabicPeriod", number);
                }
            }
        }
    }

    internal static class Numbering
    {
        public static string Format(string scheme, int n)
        {
            string body = scheme.StartsWith("alphaLc") ? Alpha(n).ToLowerInvariant()
                : scheme.StartsWith("alphaUc") ? Alpha(n)
                : scheme.StartsWith("romanLc") ? Roman(n).ToLowerInvariant()
                : scheme.StartsWith("romanUc") ? Roman(n)
                : n.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return scheme.EndsWith("ParenBoth") ? $"({body})"
                : scheme.EndsWith("ParenR") ? body + ")"
                : scheme.EndsWith("Period") ? body + "."
                : scheme.EndsWith("Minus") ? body + "-"
                : body;
        }

        private static string Alpha(int n)
        {
            var s = "";
            while (n > 0)
            {
                s = (char)('A' + (n - 1) % 26) + s;
                n = (n - 1) / 26;
            }

            return s;
        }

        private static string Roman(int n)
        {
            var map = new[] { (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"), (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I") };
            var s = "";
            foreach (var (v, r) in map)
            {
                while (n >= v)
                {
                    s += r;
                    n -= v;
                }
            }

            return s;
        }
    }

    public interface IPortionCollection : IEnumerable<IPortion>
    {
        int Count { get; }
        IPortion this[int index] { get; }
        void Add(IPortion value);
        void Insert(int index, IPortion value);
        void Clear();
    }

    internal sealed class PortionCollection(Paragraph paragraph) : IPortionCollection
    {
        private List<IPortion> Items() =>
            paragraph.Element.ChildElements.Where(e => e is A.Run or A.Field or A.Break)
                .Select(e => (IPortion)new Portion(paragraph, e)).ToList();

        public int Count => Items().Count;
        public IPortion this[int index] => Items()[index];
        public IEnumerator<IPortion> GetEnumerator() => Items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>A portion not yet in any paragraph joins this one; one already in a paragraph is copied.</summary>
        private OpenXmlElement Take(IPortion value)
        {
            var portion = (Portion)value;
            if (portion.Element.Parent is not null) return portion.Element.CloneNode(true);
            portion.Paragraph = paragraph;
            return portion.Element;
        }

        /// <summary>Runs go before the paragraph's end-of-paragraph run properties.</summary>
        public void Add(IPortion value)
        {
            var element = Take(value);
            var end = paragraph.Element.GetFirstChild<A.EndParagraphRunProperties>();
            if (end is null) paragraph.Element.AppendChild(element);
            else end.InsertBeforeSelf(element);
        }

        public void Insert(int index, IPortion value)
        {
            var items = Items();
            if (index >= items.Count) Add(value);
            else ((Portion)items[index]).Element.InsertBeforeSelf(Take(value));
        }

        public void Clear()
        {
            foreach (var e in paragraph.Element.ChildElements.Where(e => e is A.Run or A.Field or A.Break).ToList()) e.Remove();
        }
    }

    public interface IFontData
    {
        string FontName { get; }
    }

    public interface IPortionFormatEffectiveData
    {
        TextCapType TextCapType { get; }
        float FontHeight { get; }
    }

    public interface IPortionFormat
    {
        IFontData SymbolFont { get; }
        IPortionFormatEffectiveData GetEffective();
        float FontHeight { get; set; }
        NullableBool FontBold { get; set; }
        NullableBool FontItalic { get; set; }
        TextUnderlineType FontUnderline { get; set; }
        TextStrikethroughType StrikethroughType { get; set; }
        IColorFormat HighlightColor { get; }
        IFillFormat FillFormat { get; }
        IFillFormat UnderlineFillFormat { get; }
        ILineFormat LineFormat { get; }
    }

    public interface IPortion
    {
        string Text { get; set; }
        IPortionFormat PortionFormat { get; }
        RectangleF GetRect();
    }

    public sealed class Portion : IPortion, IPortionFormatEffectiveData
    {
        private Paragraph _paragraph;
        private OpenXmlElement _element;

        internal Portion(Paragraph paragraph, OpenXmlElement element)
        {
            _paragraph = paragraph;
            _element = element;
        }

        /// <summary>A copy of <paramref name="source"/> (a cloned a:r) that joins a paragraph when added to its portions.</summary>
        public Portion(Portion source) : this(source._paragraph, source._element.CloneNode(true))
        {
        }

        internal OpenXmlElement Element => _element;
        internal Paragraph Paragraph { get => _paragraph; set => _paragraph = value; }

        private A.RunProperties? Properties => _element.GetFirstChild<A.RunProperties>();

        private A.TextCharacterPropertiesType RunProperties(bool create) =>
            Properties ?? (create && _element is A.Run or A.Field ? _element.PrependChild(new A.RunProperties()) : null);

        /// <summary>Turns a field (slide number, date) into a plain run holding the field's current text.</summary>
        public void RemoveField()
        {
            if (_element is not A.Field field) return;
            var run = new A.Run();
            foreach (var child in field.ChildElements.Where(c => c is A.RunProperties or A.Text)) run.AppendChild(child.CloneNode(true));
            field.InsertBeforeSelf(run);
            field.Remove();
            _element = run;
        }

        public string Text
        {
            get => _element is A.Break ? "\v" : _element.GetFirstChild<A.Text>()?.Text ?? string.Empty;
            set
            {
                var text = _element.GetFirstChild<A.Text>() ?? _element.AppendChild(new A.Text());
                text.Text = value ?? string.Empty;
            }
        }

        public IPortionFormat PortionFormat => new PortionFormat(RunProperties, () => _paragraph.FontSize, this);

        internal IFontData SymbolFont =>
            Properties?.GetFirstChild<A.SymbolFont>()?.Typeface?.Value is string face ? new Font(face) : null;

        /// <summary>
        /// Only the run's own a:rPr is read here. FontHeight falls back to the paragraph estimate:
        /// the first sized run, then its a:defRPr, then 18. Aspose.Slides resolves effective values
        /// through the paragraph, list, layout and master styles instead.
        /// </summary>
        public TextCapType TextCapType =>
            Properties?.Capital?.Value == A.TextCapsValues.All ? TextCapType.All
            : Properties?.Capital?.Value == A.TextCapsValues.Small ? TextCapType.Small
            : TextCapType.None;

        public float FontHeight => Properties?.FontSize?.Value / 100f ?? _paragraph.FontSize;

        public RectangleF GetRect()
        {
            var before = _paragraph.Element.ChildElements.TakeWhile(e => !ReferenceEquals(e, _element))
                .Where(e => e is A.Run or A.Field).Sum(e => e.GetFirstChild<A.Text>()?.Text?.Length ?? 0);
            var size = FontHeight;
            // Each portion is treated as a single line at its paragraph's estimated top, with no
            // wrapping. x is 7.2 plus half the font size for each character in the earlier runs
            // and fields; breaks add nothing. For example, 10 earlier characters at 20 pt give x =
            // 107.2. Aspose.Slides measures the laid-out text instead.
            return new RectangleF(7.2f + before * size * 0.5f, _paragraph.Top, Text.Length * size * 0.5f, size * 1.2f);
        }

        public override bool Equals(object obj) => obj is Portion p && ReferenceEquals(p._element, _element);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(_element);

        internal sealed record Font(string FontName) : IFontData;
    }

    public interface IRowCollection : IEnumerable<IRow>
    {
        int Count { get; }
        IRow this[int index] { get; }
        IRow[] InsertClone(int index, IRow templ, bool cloneCols);
    }

    public interface IColumnCollection : IEnumerable<IColumn>
    {
        int Count { get; }
        IColumn this[int index] { get; }
        IColumn[] InsertClone(int index, IColumn templ, bool cloneRows);
    }

    public interface ITable : IGraphicalObject
    {
        ICell this[int columnIndex, int rowIndex] { get; }
        IRowCollection Rows { get; }
        IColumnCollection Columns { get; }
        void MergeCells(ICell cell1, ICell cell2, bool allowSplitting);
    }

    public interface ICell
    {
        double OffsetX { get; }
        double OffsetY { get; }
        double Width { get; }
        double Height { get; }
        double MarginLeft { get; }
        double MarginRight { get; }
        double MarginTop { get; }
        double MarginBottom { get; }
        TextAnchorType TextAnchorType { get; }
        int FirstRowIndex { get; }
        int FirstColumnIndex { get; }
        ITable Table { get; }
        ITextFrame TextFrame { get; }
        int RowSpan { get; }
        int ColSpan { get; }
        bool IsMergedCell { get; }
        ICellFormat CellFormat { get; }
        void SplitByRowSpan(int rowSpan);
        void SplitByColSpan(int colSpan);
    }

    public interface ICellFormat
    {
        IFillFormat FillFormat { get; }
    }

    internal sealed class Table(Slide slide, P.GraphicFrame frame) : Shape(slide, frame), ITable
    {
        internal A.Table Model => frame.Descendants<A.Table>().First();
        internal List<A.TableRow> RowElements => Model.Elements<A.TableRow>().ToList();
        internal List<double> ColumnWidths =>
            Model.TableGrid!.Elements<A.GridColumn>().Select(c => (c.Width?.Value ?? 0) / Package.EmuPerPoint).ToList();

        public ICell this[int columnIndex, int rowIndex] => new TableCell(this, columnIndex, rowIndex);
        /// <summary>
        /// Merges the rectangle covering both cells (and the merges they already belong to): its top-left
        /// cell gets the spans, the others hMerge / vMerge. Merges crossing the rectangle's edge need
        /// <paramref name="allowSplitting"/>.
        /// </summary>
        public void MergeCells(ICell cell1, ICell cell2, bool allowSplitting)
        {
            int top = Math.Min(cell1.FirstRowIndex, cell2.FirstRowIndex), left = Math.Min(cell1.FirstColumnIndex, cell2.FirstColumnIndex);
            int bottom = Math.Max(cell1.FirstRowIndex + cell1.RowSpan, cell2.FirstRowIndex + cell2.RowSpan) - 1;
            int right = Math.Max(cell1.FirstColumnIndex + cell1.ColSpan, cell2.FirstColumnIndex + cell2.ColSpan) - 1;
            var rows = RowElements;
            for (var r = top; r <= bottom; r++)
            {
                var cells = rows[r].Elements<A.TableCell>().ToList();
                for (var c = left; c <= right; c++)
                {
                    var cell = new TableCell(this, c, r);
                    if (!allowSplitting && cell.IsMergedCell && (cell.FirstRowIndex < top || cell.FirstColumnIndex < left
                            || cell.FirstRowIndex + cell.RowSpan - 1 > bottom || cell.FirstColumnIndex + cell.ColSpan - 1 > right))
                    {
                        throw new PptxException("The cells to merge overlap a merged cell outside them.");
                    }

                    var element = cells[c];
                    element.RowSpan = null;
                    element.GridSpan = null;
                    element.HorizontalMerge = c > left ? true : null;
                    element.VerticalMerge = r > top ? true : null;
                }
            }

            var lead = rows[top].Elements<A.TableCell>().ElementAt(left);
            lead.RowSpan = bottom > top ? bottom - top + 1 : null;
            lead.GridSpan = right > left ? right - left + 1 : null;
        }

        public IRowCollection Rows => new RowCollection(this);
        public IColumnCollection Columns => new ColumnCollection(this);

        /// <summary>Cells of one row, left to right.</summary>
        private sealed class Row(Table table, int index) : IRow
        {
            internal int Index => index;
            public IList<ICell> AsICellCollection => Enumerable.Range(0, table.ColumnWidths.Count).Select(c => (ICell)new TableCell(table, c, index)).ToList();
            public IEnumerator<ICell> GetEnumerator() => AsICellCollection.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>Cells of one column, top to bottom; the width is the a:gridCol's, in points.</summary>
        private sealed class Column(Table table, int index) : IColumn
        {
            internal int Index => index;
            private A.GridColumn Grid => table.Model.TableGrid!.Elements<A.GridColumn>().ElementAt(index);

            public double Width
            {
                get => (Grid.Width?.Value ?? 0) / Package.EmuPerPoint;
                set => Grid.Width = (long)Math.Round(value * Package.EmuPerPoint);
            }

            public IEnumerator<ICell> GetEnumerator() => Enumerable.Range(0, table.RowElements.Count).Select(r => (ICell)new TableCell(table, index, r)).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>A copied cell stands alone: merge marks are dropped from the copy.</summary>
        private static A.TableCell Unmerged(A.TableCell cell)
        {
            var copy = (A.TableCell)cell.CloneNode(true);
            copy.GridSpan = null;
            copy.RowSpan = null;
            copy.HorizontalMerge = null;
            copy.VerticalMerge = null;
            return copy;
        }

        private sealed class RowCollection(Table table) : IRowCollection
        {
            public int Count => table.RowElements.Count;
            public IRow this[int index] => new Row(table, index);
            public IEnumerator<IRow> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            /// <summary>Inserts a copy of <paramref name="templ"/> (height, cells and text) at <paramref name="index"/>.</summary>
            public IRow[] InsertClone(int index, IRow templ, bool cloneCols)
            {
                var source = table.RowElements[((Row)templ).Index];
                var copy = new A.TableRow { Height = source.Height };
                foreach (var cell in source.Elements<A.TableCell>()) copy.AppendChild(Unmerged(cell));
                var rows = table.RowElements;
                if (index < rows.Count) rows[index].InsertBeforeSelf(copy);
                else rows[^1].InsertAfterSelf(copy);
                return [this[index]];
            }
        }

        private sealed class ColumnCollection(Table table) : IColumnCollection
        {
            public int Count => table.ColumnWidths.Count;
            public IColumn this[int index] => new Column(table, index);
            public IEnumerator<IColumn> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            /// <summary>Inserts a copy of <paramref name="templ"/> (grid width and each row's cell) at <paramref name="index"/>.</summary>
            public IColumn[] InsertClone(int index, IColumn templ, bool cloneRows)
            {
                var from = ((Column)templ).Index;
                var grid = table.Model.TableGrid!.Elements<A.GridColumn>().ToList();
                var gridCopy = new A.GridColumn { Width = grid[from].Width };
                if (index < grid.Count) grid[index].InsertBeforeSelf(gridCopy);
                else grid[^1].InsertAfterSelf(gridCopy);
                foreach (var row in table.RowElements)
                {
                    var cells = row.Elements<A.TableCell>().ToList();
                    var copy = Unmerged(cells[from]);
                    if (index < cells.Count) cells[index].InsertBeforeSelf(copy);
                    else cells[^1].InsertAfterSelf(copy);
                }

                return [this[index]];
            }
        }
    }

    internal sealed class TableCell(Table table, int column, int row) : ICell
    {
        internal A.TableCell Element => table.RowElements[row].Elements<A.TableCell>().ElementAt(column);
        private A.TableCellProperties? Props => Element.TableCellProperties;

        public double OffsetX => table.ColumnWidths.Take(column).Sum();
        public double OffsetY => table.RowElements.Take(row).Sum(r => (r.Height?.Value ?? 0) / Package.EmuPerPoint);
        public double Width => table.ColumnWidths.Skip(column).Take(Math.Max(1, Element.GridSpan?.Value ?? 1)).Sum();
        public double Height => table.RowElements.Skip(row).Take(Math.Max(1, Element.RowSpan?.Value ?? 1)).Sum(r => (r.Height?.Value ?? 0) / Package.EmuPerPoint);
        public double MarginLeft => (Props?.LeftMargin?.Value ?? 91440) / Package.EmuPerPoint;
        public double MarginRight => (Props?.RightMargin?.Value ?? 91440) / Package.EmuPerPoint;
        public double MarginTop => (Props?.TopMargin?.Value ?? 45720) / Package.EmuPerPoint;
        public double MarginBottom => (Props?.BottomMargin?.Value ?? 45720) / Package.EmuPerPoint;

        public TextAnchorType TextAnchorType =>
            Props?.Anchor?.Value == A.TextAnchoringTypeValues.Center ? TextAnchorType.Center
            : Props?.Anchor?.Value == A.TextAnchoringTypeValues.Bottom ? TextAnchorType.Bottom
            : TextAnchorType.Top;

        /// <summary>A cell covered by a merge reports the row and column of the merge's first cell.</summary>
        public int FirstRowIndex
        {
            get
            {
                var r = row;
                while (r > 0 && table.RowElements[r].Elements<A.TableCell>().ElementAt(column).VerticalMerge?.Value == true) r--;
                return r;
            }
        }

        public int FirstColumnIndex
        {
            get
            {
                var c = column;
                while (c > 0 && table.RowElements[row].Elements<A.TableCell>().ElementAt(c).HorizontalMerge?.Value == true) c--;
                return c;
            }
        }

        public ITable Table => table;
        public ITextFrame TextFrame => new TextFrame(Element.TextBody!, null, this);

        public int RowSpan => Math.Max(1, Element.RowSpan?.Value ?? 1);
        public int ColSpan => Math.Max(1, Element.GridSpan?.Value ?? 1);
        public bool IsMergedCell => RowSpan > 1 || ColSpan > 1 || Element.HorizontalMerge?.Value == true || Element.VerticalMerge?.Value == true;

        public ICellFormat CellFormat => new Format(this);

        private sealed class Format(TableCell cell) : ICellFormat
        {
            public IFillFormat FillFormat => new FillFormat(create => cell.Element.TableCellProperties ?? (create ? cell.Element.AppendChild(new A.TableCellProperties()) : null));
        }

        /// <summary>Keeps <paramref name="rowSpan"/> rows merged into this cell and frees the cells below them.</summary>
        public void SplitByRowSpan(int rowSpan)
        {
            var span = RowSpan;
            for (var r = row + rowSpan; r < row + span; r++)
            {
                var covered = table.RowElements[r].Elements<A.TableCell>().ElementAt(column);
                covered.VerticalMerge = null;
                if (r == row + rowSpan && span - rowSpan > 1) covered.RowSpan = span - rowSpan;
            }

            Element.RowSpan = rowSpan > 1 ? rowSpan : null;
        }

        /// <summary>Keeps <paramref name="colSpan"/> columns merged into this cell and frees the cells right of them.</summary>
        public void SplitByColSpan(int colSpan)
        {
            var span = ColSpan;
            var cells = table.RowElements[row].Elements<A.TableCell>().ToList();
            for (var c = column + colSpan; c < column + span; c++)
            {
                cells[c].HorizontalMerge = null;
                if (c == column + colSpan && span - colSpan > 1) cells[c].GridSpan = span - colSpan;
            }

            Element.GridSpan = colSpan > 1 ? colSpan : null;
        }

        public override bool Equals(object obj) => obj is TableCell c && c.Table.Equals(table) && c.FirstRowIndex == FirstRowIndex && c.FirstColumnIndex == FirstColumnIndex;
        public override int GetHashCode() => HashCode.Combine(table, FirstRowIndex, FirstColumnIndex);
    }
}

namespace Aspose.Slides.Charts
{
    using C = DocumentFormat.OpenXml.Drawing.Charts;

    /// <summary>Workbook: the chart is linked to an external workbook; InternalWorkbook: its data is embedded.</summary>
    public enum ChartDataSourceType { InternalWorkbook, Workbook }

    public interface IChart : IGraphicalObject
    {
        IChartTitle ChartTitle { get; }
        IChartData ChartData { get; }
        bool HasLegend { get; }
        ILegend Legend { get; }
    }

    public interface IChartTitle
    {
        /// <summary>The title's own rich text; null when the title text comes from the data.</summary>
        ITextFrame TextFrameForOverriding { get; }
    }

    public interface ILegend
    {
        IChartTextFormat TextFormat { get; }
    }

    public interface IChartTextFormat
    {
        IPortionFormat PortionFormat { get; }
    }

    public interface IChartDataCell
    {
        object Value { get; }
    }

    public interface IChartCategory
    {
        IChartDataCell AsCell { get; }
    }

    public interface IStringChartValue
    {
        IList<IChartDataCell> AsCells { get; }
    }

    public interface IChartSeries
    {
        IStringChartValue Name { get; }
    }

    public interface IChartData
    {
        ChartDataSourceType DataSourceType { get; }
        string ExternalWorkbookPath { get; }
        IList<IChartCategory> Categories { get; }
        IList<IChartSeries> Series { get; }
    }

    /// <summary>A chart frame read from its chart part (c:chartSpace): title, legend, series names and the cached categories.</summary>
    internal sealed class Chart(Slide slide, P.GraphicFrame frame) : Shape(slide, frame), IChart, IChartTitle, IChartData, ILegend, IChartTextFormat
    {
        private ChartPart Part =>
            frame.Descendants<C.ChartReference>().First().Id?.Value is { } id && slide.Part.TryGetPartById(id, out var part) ? part as ChartPart : null;

        private C.Chart Model => Part?.ChartSpace?.GetFirstChild<C.Chart>();

        public IChartTitle ChartTitle => Model?.Title is null ? null : this;

        public ITextFrame TextFrameForOverriding =>
            Model?.Title?.ChartText?.RichText is { } rich ? new TextFrame(rich, this, null) : null;

        public IChartData ChartData => this;

        public ChartDataSourceType DataSourceType =>
            Part?.ChartSpace?.GetFirstChild<C.ExternalData>()?.Id?.Value is { } id && Part.ExternalRelationships.Any(r => r.Id == id)
                ? ChartDataSourceType.Workbook : ChartDataSourceType.InternalWorkbook;

        public string ExternalWorkbookPath =>
            Part?.ChartSpace?.GetFirstChild<C.ExternalData>()?.Id?.Value is { } id
                ? Part.ExternalRelationships.FirstOrDefault(r => r.Id == id)?.Uri.OriginalString ?? string.Empty : string.Empty;

        private IEnumerable<OpenXmlCompositeElement> SeriesElements =>
            Model?.PlotArea?.Descendants<OpenXmlCompositeElement>().Where(e => e.LocalName == "ser") ?? [];

        private static IChartDataCell Cell(string value) => new DataCell(value);

        private static IEnumerable<string> Points(OpenXmlElement element) =>
            element?.Descendants<C.StringPoint>().Select(p => p.NumericValue?.Text ?? string.Empty)
                .Concat(element.Descendants<C.NumericPoint>().Select(p => p.NumericValue?.Text ?? string.Empty)) ?? [];

        public IList<IChartCategory> Categories =>
            Points(SeriesElements.FirstOrDefault()?.GetFirstChild<C.CategoryAxisData>()).Select(v => (IChartCategory)new Category(Cell(v))).ToList();

        public IList<IChartSeries> Series =>
            SeriesElements.Select(s => (IChartSeries)new SeriesName(s.GetFirstChild<C.SeriesText>() is { } tx
                ? (tx.NumericValue is { } v ? [v.Text] : Points(tx).ToList())
                : new List<string>())).ToList();

        public bool HasLegend => Model?.Legend is not null;
        public ILegend Legend => HasLegend ? this : null;
        public IChartTextFormat TextFormat => this;

        /// <summary>The legend's default run properties (c:txPr/a:p/a:pPr/a:defRPr).</summary>
        public IPortionFormat PortionFormat => new PortionFormat(create =>
        {
            var legend = Model?.Legend;
            var txPr = legend?.GetFirstChild<C.TextProperties>();
            if (txPr is null && create && legend is not null)
                txPr = legend.AppendChild(new C.TextProperties(new A.BodyProperties(), new A.ListStyle(), new A.Paragraph()));
            var paragraph = txPr?.GetFirstChild<A.Paragraph>();
            var pPr = paragraph?.ParagraphProperties ?? (create ? paragraph?.PrependChild(new A.ParagraphProperties()) : null);
            return pPr?.GetFirstChild<A.DefaultRunProperties>() ?? (create ? pPr?.AppendChild(new A.DefaultRunProperties()) : null);
        }, () => 10f);

        private sealed record DataCell(object Value) : IChartDataCell;

        private sealed record Category(IChartDataCell AsCell) : IChartCategory;

        private sealed class SeriesName(List<string> values) : IChartSeries, IStringChartValue
        {
            public IStringChartValue Name => this;
            public IList<IChartDataCell> AsCells => values.Select(Cell).ToList();
            public override string ToString() => string.Join(" ", values);
        }
    }
}
