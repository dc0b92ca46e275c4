// Stand-in for Aspose.Slides (package not served): fill, line and text formatting, group shapes,
// pictures, table rows and columns, and the enums the redline callers read and set. Formats are
// views over the spPr / rPr / pPr elements of the shape or run they belong to.
using System.Drawing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public enum NullableBool { NotDefined, True, False }

    public enum FillType { NotDefined, NoFill, Solid, Gradient, Pattern, Picture, Group }

    public enum ColorType { NotDefined, RGB, HSL, Scheme, System, Preset }

    public enum ColorTransformOperation { Tint, Shade, Comp, Inv, Gray, Alpha, AlphaOffset, AlphaModulate, Hue, HueOffset, HueModulate, Saturation, SaturationOffset, SaturationModulate, Luminance, LuminanceOffset, LuminanceModulate, Red, RedOffset, RedModulate, Green, GreenOffset, GreenModulate, Blue, BlueOffset, BlueModulate, Gamma, InverseGamma }

    public enum TextUnderlineType { NotDefined, None, Words, Single, Double, Heavy, Dotted, HeavyDotted, Dashed, HeavyDashed, LongDashed, HeavyLongDashed, DotDash, HeavyDotDash, DotDotDash, HeavyDotDotDash, Wavy, HeavyWavy, DoubleWavy }

    public enum TextStrikethroughType { NotDefined, None, Single, Double }

    public enum TextAutofitType { NotDefined, None, Normal, Shape }

    public enum LineDashStyle { NotDefined, Solid, Dot, Dash, LargeDash, DashDot, LargeDashDot, LargeDashDotDot, SystemDash, SystemDot, SystemDashDot, SystemDashDotDot, Custom }

    public enum NumberedBulletStyle { NotDefined, BulletAlphaLCPeriod, BulletAlphaUCPeriod, BulletArabicParenRight, BulletArabicPeriod, BulletRomanLCParenBoth, BulletRomanLCParenRight, BulletRomanLCPeriod, BulletRomanUCPeriod, BulletAlphaLCParenBoth, BulletAlphaLCParenRight, BulletAlphaUCParenBoth, BulletAlphaUCParenRight, BulletArabicParenBoth, BulletArabicPlain, BulletRomanUCParenBoth, BulletRomanUCParenRight, Other }

    public enum ShapeType { NotDefined, Custom, Line, StraightConnector1, Rectangle, RoundCornerRectangle, Ellipse, Triangle, RightTriangle, Diamond, Other }

    public enum PlaceholderType { Title, Body, CenteredTitle, Subtitle, DateAndTime, SlideNumber, Footer, Header, Object, Chart, Table, ClipArt, Diagram, Media, SlideImage, Picture }

    public interface ISlideComponent { }

    public interface IGroupShape : IShape
    {
        IShapeCollection Shapes { get; }
    }

    public enum LineArrowheadStyle { NotDefined, None, Triangle, Stealth, Diamond, Oval, Open }

    public enum LineArrowheadWidth { NotDefined, Narrow, Medium, Wide }

    public enum LineArrowheadLength { NotDefined, Short, Medium, Long }

    public enum BackgroundType { NotDefined, Themed, OwnBackground }

    public enum PlaceholderSize { Full, Half, Quarter }

    public enum Direction { Horizontal, Vertical }

    public interface IPlaceholder
    {
        PlaceholderType Type { get; }
        PlaceholderSize Size { get; }
        Direction Orientation { get; }
    }

    internal sealed class Placeholder(P.PlaceholderShape ph) : IPlaceholder
    {
        public PlaceholderType Type =>
            ph.Type?.Value is not { } t ? PlaceholderType.Object
            : t == P.PlaceholderValues.Title ? PlaceholderType.Title
            : t == P.PlaceholderValues.Body ? PlaceholderType.Body
            : t == P.PlaceholderValues.CenteredTitle ? PlaceholderType.CenteredTitle
            : t == P.PlaceholderValues.SubTitle ? PlaceholderType.Subtitle
            : t == P.PlaceholderValues.DateAndTime ? PlaceholderType.DateAndTime
            : t == P.PlaceholderValues.SlideNumber ? PlaceholderType.SlideNumber
            : t == P.PlaceholderValues.Footer ? PlaceholderType.Footer
            : t == P.PlaceholderValues.Header ? PlaceholderType.Header
            : t == P.PlaceholderValues.Chart ? PlaceholderType.Chart
            : t == P.PlaceholderValues.Table ? PlaceholderType.Table
            : t == P.PlaceholderValues.ClipArt ? PlaceholderType.ClipArt
            : t == P.PlaceholderValues.Diagram ? PlaceholderType.Diagram
            : t == P.PlaceholderValues.Media ? PlaceholderType.Media
            : t == P.PlaceholderValues.SlideImage ? PlaceholderType.SlideImage
            : t == P.PlaceholderValues.Picture ? PlaceholderType.Picture
            : PlaceholderType.Object;

        public PlaceholderSize Size =>
            ph.Size?.Value == P.PlaceholderSizeValues.Half ? PlaceholderSize.Half
            : ph.Size?.Value == P.PlaceholderSizeValues.Quarter ? PlaceholderSize.Quarter
            : PlaceholderSize.Full;

        public Direction Orientation => ph.Orientation?.Value == P.DirectionValues.Vertical ? Direction.Vertical : Direction.Horizontal;
    }

    public interface IColorFormat
    {
        Color Color { get; set; }
        ColorType ColorType { get; }
        IColorOperationCollection ColorTransform { get; }
    }

    public interface IColorOperationCollection
    {
        void Add(ColorTransformOperation operation, float parameter);
    }

    /// <summary>
    /// The colour held by a container element (a:solidFill, a:highlight, a:buClr); the container is made
    /// when a colour is set. Scheme colours read as the theme's colour when the theme can be reached.
    /// </summary>
    internal sealed class ColorFormat(Func<bool, OpenXmlCompositeElement> container) : IColorFormat, IColorOperationCollection
    {
        private OpenXmlCompositeElement Value(bool create) =>
            container(create)?.ChildElements.OfType<OpenXmlCompositeElement>().FirstOrDefault(c =>
                c is A.RgbColorModelHex or A.SchemeColor or A.SystemColor or A.PresetColor or A.HslColor or A.RgbColorModelPercentage);

        public ColorType ColorType => Value(false) switch
        {
            A.RgbColorModelHex or A.RgbColorModelPercentage => ColorType.RGB,
            A.HslColor => ColorType.HSL,
            A.SchemeColor => ColorType.Scheme,
            A.SystemColor => ColorType.System,
            A.PresetColor => ColorType.Preset,
            _ => ColorType.NotDefined
        };

        public Color Color
        {
            get
            {
                var value = Value(false);
                var rgb = value switch
                {
                    A.RgbColorModelHex hex => hex.Val?.Value,
                    A.SystemColor sys => sys.LastColor?.Value,
                    A.SchemeColor scheme => Theme.Rgb(value, scheme.Val?.InnerText),
                    A.PresetColor preset => preset.Val?.InnerText is { } name && Color.FromName(name) is { IsKnownColor: true } known ? $"{known.R:X2}{known.G:X2}{known.B:X2}" : null,
                    _ => null
                };
                // HSL colours, percentage RGB colours, preset names that System.Drawing doesn't
                // know, and scheme colours whose theme can't be reached all read as Color.Empty in
                // this stub. Of the colour transforms, only a:alpha is applied. Aspose.Slides
                // works out the displayed colour in these cases.
                if (rgb is null || rgb.Length != 6) return Color.Empty;
                var n = Convert.ToInt32(rgb, 16);
                var alpha = value.GetFirstChild<A.Alpha>()?.Val?.Value is int a ? (int)Math.Round(a / 100000.0 * 255) : 255;
                return Color.FromArgb(alpha, (n >> 16) & 255, (n >> 8) & 255, n & 255);
            }
            set
            {
                var holder = container(true);
                foreach (var old in holder.ChildElements.Where(c => c is A.RgbColorModelHex or A.SchemeColor or A.SystemColor or A.PresetColor or A.HslColor or A.RgbColorModelPercentage).ToList()) old.Remove();
                var hex = new A.RgbColorModelHex { Val = $"{value.R:X2}{value.G:X2}{value.B:X2}" };
                if (value.A < 255) hex.AppendChild(new A.Alpha { Val = (int)Math.Round(value.A / 255.0 * 100000) });
                holder.PrependChild(hex);
            }
        }

        public IColorOperationCollection ColorTransform => this;

        /// <summary>Adds the operation to the colour element; fractions are written in thousandths of a percent.</summary>
        public void Add(ColorTransformOperation operation, float parameter)
        {
            var value = Value(true) ?? throw new PptxException("The colour is not defined.");
            var val = (int)Math.Round(parameter * 100000);
            // Only ten operations can be written in this stub: the alpha, tint, shade, luminance
            // and saturation ones and Gray. Any other value, such as Hue, Red or Gamma, throws
            // ArgumentOutOfRangeException, whereas Aspose.Slides records every
            // ColorTransformOperation.
            OpenXmlElement op = operation switch
            {
                ColorTransformOperation.Alpha => new A.Alpha { Val = val },
                ColorTransformOperation.AlphaModulate => new A.AlphaModulation { Val = val },
                ColorTransformOperation.AlphaOffset => new A.AlphaOffset { Val = val },
                ColorTransformOperation.Tint => new A.Tint { Val = val },
                ColorTransformOperation.Shade => new A.Shade { Val = val },
                ColorTransformOperation.Luminance => new A.Luminance { Val = val },
                ColorTransformOperation.LuminanceModulate => new A.LuminanceModulation { Val = val },
                ColorTransformOperation.LuminanceOffset => new A.LuminanceOffset { Val = val },
                ColorTransformOperation.Saturation => new A.Saturation { Val = val },
                ColorTransformOperation.Gray => new A.Gray(),
                _ => throw new ArgumentOutOfRangeException(nameof(operation))
            };
            if (op is A.Alpha) value.GetFirstChild<A.Alpha>()?.Remove();
            value.AppendChild(op);
        }
    }

    internal static class Theme
    {
        /// <summary>The rgb of a scheme colour from the theme of the part the element sits in (slide → layout → master → theme).</summary>
        public static string Rgb(OpenXmlElement element, string name)
        {
            var root = element.Ancestors<OpenXmlPartRootElement>().FirstOrDefault();
            var part = root?.OpenXmlPart;
            var master = part switch
            {
                SlidePart s => s.SlideLayoutPart?.SlideMasterPart,
                SlideLayoutPart l => l.SlideMasterPart,
                SlideMasterPart m => m,
                _ => null
            };
            var scheme = master?.ThemePart?.Theme?.ThemeElements?.ColorScheme;
            if (scheme is null || name is null) return null;
            name = name switch { "tx1" => "dk1", "bg1" => "lt1", "tx2" => "dk2", "bg2" => "lt2", _ => name };
            var color = scheme.ChildElements.FirstOrDefault(c => c.LocalName == name);
            return color?.GetFirstChild<A.RgbColorModelHex>()?.Val?.Value ?? color?.GetFirstChild<A.SystemColor>()?.LastColor?.Value;
        }
    }

    public interface IFillFormat : ILineFillFormat
    {
        void CopyProperties(IFillFormat target);
        IPictureFillFormat PictureFillFormat { get; }
        IFillFormatEffectiveData GetEffective();
    }

    public interface ILineFillFormat
    {
        FillType FillType { get; set; }
        IColorFormat SolidFillColor { get; }
        IPatternFormat PatternFormat { get; }
        IGradientFormat GradientFormat { get; }
    }

    public interface IFillFormatEffectiveData
    {
        FillType FillType { get; }
        Color SolidFillColor { get; }
        IGradientFormatEffectiveData GradientFormat { get; }
        IPatternFormatEffectiveData PatternFormat { get; }
    }

    public interface IPatternFormat
    {
        IColorFormat ForeColor { get; }
        IColorFormat BackColor { get; }
    }

    public interface IPatternFormatEffectiveData
    {
        Color ForeColor { get; }
        Color BackColor { get; }
    }

    public interface IGradientStop
    {
        IColorFormat Color { get; }
    }

    public interface IGradientStopEffectiveData
    {
        Color Color { get; }
    }

    public interface IGradientFormat
    {
        IList<IGradientStop> GradientStops { get; }
    }

    public interface IGradientFormatEffectiveData
    {
        IList<IGradientStopEffectiveData> GradientStops { get; }
    }

    /// <summary>
    /// The fill child (a:noFill, a:solidFill, a:gradFill, a:pattFill, a:blipFill, a:grpFill) of a properties
    /// element (p:spPr, a:rPr, a:ln, a:tcPr, p:bgPr); setting the type replaces that child.
    /// </summary>
    internal sealed class FillFormat(Func<bool, OpenXmlCompositeElement> owner) : IFillFormat, IFillFormatEffectiveData, IPatternFormat, IGradientFormat, IPatternFormatEffectiveData, IGradientFormatEffectiveData
    {
        private static bool IsFill(OpenXmlElement e) => e is A.NoFill or A.SolidFill or A.GradientFill or A.PatternFill or A.BlipFill or A.GroupFill || e.LocalName == "blipFill";

        private OpenXmlElement Fill => owner(false)?.ChildElements.FirstOrDefault(IsFill);

        public FillType FillType
        {
            get => Fill switch
            {
                A.NoFill => FillType.NoFill,
                A.SolidFill => FillType.Solid,
                A.GradientFill => FillType.Gradient,
                A.PatternFill => FillType.Pattern,
                A.GroupFill => FillType.Group,
                null => FillType.NotDefined,
                _ => FillType.Picture
            };
            set
            {
                if (value == FillType) return;
                var parent = owner(true);
                Fill?.Remove();
                OpenXmlElement fill = value switch
                {
                    FillType.NoFill => new A.NoFill(),
                    FillType.Solid => new A.SolidFill(),
                    FillType.Gradient => new A.GradientFill(),
                    FillType.Pattern => new A.PatternFill(),
                    FillType.Group => new A.GroupFill(),
                    FillType.Picture => new A.BlipFill(),
                    _ => null
                };
                if (fill is null) return;
                // Schema order: in a:ln the fill comes first; in a:rPr after a:ln; in p:spPr after the geometry;
                // in a:tcPr after the cell borders and 3-D properties.
                var before = parent.ChildElements.LastOrDefault(c =>
                    c is A.Transform2D or A.CustomGeometry or A.PresetGeometry or A.LeftBorderLineProperties or A.RightBorderLineProperties
                        or A.TopBorderLineProperties or A.BottomBorderLineProperties or A.TopLeftToBottomRightBorderLineProperties
                        or A.BottomLeftToTopRightBorderLineProperties or A.Cell3DProperties
                    || (c is A.Outline && parent is A.TextCharacterPropertiesType));
                if (before is null) parent.PrependChild(fill);
                else before.InsertAfterSelf(fill);
            }
        }

        public IColorFormat SolidFillColor => new ColorFormat(create => create ? SolidFill(true) : Fill as A.SolidFill);

        private A.SolidFill SolidFill(bool create)
        {
            if (Fill is A.SolidFill solid) return solid;
            FillType = FillType.Solid;
            return (A.SolidFill)Fill;
        }

        public IPictureFillFormat PictureFillFormat => new PictureFillFormat(() => Fill as OpenXmlCompositeElement);
        public IPatternFormat PatternFormat => this;
        public IGradientFormat GradientFormat => this;

        public IColorFormat ForeColor => new ColorFormat(_ => (Fill as A.PatternFill)?.ForegroundColor ?? (OpenXmlCompositeElement)(Fill as A.PatternFill)?.AppendChild(new A.ForegroundColor()));
        public IColorFormat BackColor => new ColorFormat(_ => (Fill as A.PatternFill)?.BackgroundColor ?? (OpenXmlCompositeElement)(Fill as A.PatternFill)?.AppendChild(new A.BackgroundColor()));

        /// <summary>
        /// Each read builds a new list from the a:gsLst children, so adding or removing items here
        /// doesn't change the fill. Aspose.Slides' gradient stop collection edits the gradient
        /// itself.
        /// </summary>
        public IList<IGradientStop> GradientStops =>
            (Fill as A.GradientFill)?.GradientStopList?.Elements<A.GradientStop>().Select(s => (IGradientStop)new Stop(s)).ToList() ?? new List<IGradientStop>();

        /// <summary>The stand-in resolves only the local fill; inherited fills read as not defined.</summary>
        public IFillFormatEffectiveData GetEffective() => this;

        /// <summary>Replaces the target's fill with a copy of this one (pictures stay linked to the same image).</summary>
        public void CopyProperties(IFillFormat target)
        {
            var to = (FillFormat)target;
            to.FillType = FillType.NotDefined;
            if (Fill is null) return;
            to.FillType = FillType;
            var made = to.Fill;
            made.InsertAfterSelf(Fill.CloneNode(true));
            made.Remove();
        }
        Color IFillFormatEffectiveData.SolidFillColor => SolidFillColor.Color;
        IGradientFormatEffectiveData IFillFormatEffectiveData.GradientFormat => this;
        IPatternFormatEffectiveData IFillFormatEffectiveData.PatternFormat => this;
        Color IPatternFormatEffectiveData.ForeColor => ForeColor.Color;
        Color IPatternFormatEffectiveData.BackColor => BackColor.Color;
        IList<IGradientStopEffectiveData> IGradientFormatEffectiveData.GradientStops => GradientStops.Cast<IGradientStopEffectiveData>().ToList();

        private sealed class Stop(A.GradientStop stop) : IGradientStop, IGradientStopEffectiveData
        {
            public IColorFormat Color => new ColorFormat(_ => stop);
            System.Drawing.Color IGradientStopEffectiveData.Color => Color.Color;
        }
    }

    public interface ILineFormat
    {
        ILineFillFormat FillFormat { get; }
        double Width { get; set; }
        LineDashStyle DashStyle { get; set; }
        LineArrowheadStyle BeginArrowheadStyle { get; set; }
        LineArrowheadWidth BeginArrowheadWidth { get; set; }
        LineArrowheadLength BeginArrowheadLength { get; set; }
        LineArrowheadStyle EndArrowheadStyle { get; set; }
        void CopyProperties(ILineFormat target);
    }

    /// <summary>The a:ln of a properties element; widths are points (12700 EMU each).</summary>
    internal sealed class LineFormat(Func<bool, OpenXmlCompositeElement> owner) : ILineFormat
    {
        private A.Outline Line(bool create)
        {
            var parent = owner(create);
            var line = parent?.GetFirstChild<A.Outline>();
            if (line is not null || !create) return line;
            line = new A.Outline();
            var fill = parent.ChildElements.LastOrDefault(c => c is A.Transform2D or A.CustomGeometry or A.PresetGeometry or A.NoFill or A.SolidFill or A.GradientFill or A.PatternFill or A.BlipFill or A.GroupFill);
            if (parent is A.TextCharacterPropertiesType || fill is null) parent.PrependChild(line);
            else fill.InsertAfterSelf(line);
            return line;
        }

        public ILineFillFormat FillFormat => new FillFormat(Line);

        /// <summary>Replaces the target's a:ln with a copy of this one.</summary>
        public void CopyProperties(ILineFormat target)
        {
            var to = (LineFormat)target;
            var line = Line(false);
            to.Line(false)?.Remove();
            if (line is null) return;
            var made = to.Line(true);
            made.InsertAfterSelf(line.CloneNode(true));
            made.Remove();
        }

        public double Width
        {
            get => Line(false)?.Width?.Value is int w ? w / Package.EmuPerPoint : double.NaN;
            set => Line(true).Width = (int)Math.Round(value * Package.EmuPerPoint);
        }

        public LineDashStyle DashStyle
        {
            get
            {
                var dash = Line(false)?.GetFirstChild<A.PresetDash>()?.Val?.InnerText;
                // Enum.TryParse matches only names that equal an enum member, ignoring case, and
                // the switch adds four more. So lgDashDot, lgDashDotDot, sysDashDot and
                // sysDashDotDot read as Custom in this stub, although the setter writes them.
                // Aspose.Slides returns LargeDashDot, LargeDashDotDot, SystemDashDot and
                // SystemDashDotDot for them.
                return dash is null ? LineDashStyle.NotDefined
                    : Enum.TryParse<LineDashStyle>(dash, true, out var d) ? d
                    : dash switch { "sysDot" => LineDashStyle.SystemDot, "sysDash" => LineDashStyle.SystemDash, "lgDash" => LineDashStyle.LargeDash, "dashDot" => LineDashStyle.DashDot, _ => LineDashStyle.Custom };
            }
            set
            {
                var line = Line(true);
                line.GetFirstChild<A.PresetDash>()?.Remove();
                var name = value switch
                {
                    LineDashStyle.Solid => "solid", LineDashStyle.Dot => "dot", LineDashStyle.Dash => "dash", LineDashStyle.LargeDash => "lgDash",
                    LineDashStyle.DashDot => "dashDot", LineDashStyle.LargeDashDot => "lgDashDot", LineDashStyle.LargeDashDotDot => "lgDashDotDot",
                    LineDashStyle.SystemDash => "sysDash", LineDashStyle.SystemDot => "sysDot", LineDashStyle.SystemDashDot => "sysDashDot",
                    LineDashStyle.SystemDashDotDot => "sysDashDotDot", _ => null
                };
                if (name is null) return;
                var dash = new A.PresetDash { Val = new EnumValue<A.PresetLineDashValues>(new A.PresetLineDashValues(name)) };
                var fill = line.ChildElements.FirstOrDefault(c => c is A.NoFill or A.SolidFill or A.GradientFill or A.PatternFill);
                if (fill is null) line.PrependChild(dash);
                else fill.InsertAfterSelf(dash);
            }
        }

        private A.LineEndPropertiesType End(bool head, bool create)
        {
            var line = Line(create);
            A.LineEndPropertiesType end = head ? line?.GetFirstChild<A.HeadEnd>() : line?.GetFirstChild<A.TailEnd>();
            if (end is not null || !create) return end;
            end = head ? new A.HeadEnd() : new A.TailEnd();
            if (head && line.GetFirstChild<A.TailEnd>() is { } tail) tail.InsertBeforeSelf(end);
            else if (line.GetFirstChild<A.ExtensionList>() is { } ext) ext.InsertBeforeSelf(end);
            else line.AppendChild(end);
            return end;
        }

        private static LineArrowheadStyle Style(A.LineEndPropertiesType end) =>
            end?.Type?.InnerText is { } t && Enum.TryParse<LineArrowheadStyle>(t, true, out var s) ? s
            : end?.Type?.InnerText == "arrow" ? LineArrowheadStyle.Open : LineArrowheadStyle.NotDefined;

        private static string Name(LineArrowheadStyle style) => style == LineArrowheadStyle.Open ? "arrow" : style.ToString().ToLowerInvariant();

        public LineArrowheadStyle BeginArrowheadStyle
        {
            get => Style(End(true, false));
            set => End(true, true).Type = new EnumValue<A.LineEndValues>(new A.LineEndValues(Name(value)));
        }

        public LineArrowheadStyle EndArrowheadStyle
        {
            get => Style(End(false, false));
            set => End(false, true).Type = new EnumValue<A.LineEndValues>(new A.LineEndValues(Name(value)));
        }

        public LineArrowheadWidth BeginArrowheadWidth
        {
            get => End(true, false)?.Width?.InnerText switch { "sm" => LineArrowheadWidth.Narrow, "med" => LineArrowheadWidth.Medium, "lg" => LineArrowheadWidth.Wide, _ => LineArrowheadWidth.NotDefined };
            set => End(true, true).Width = value switch { LineArrowheadWidth.Narrow => A.LineEndWidthValues.Small, LineArrowheadWidth.Wide => A.LineEndWidthValues.Large, _ => A.LineEndWidthValues.Medium };
        }

        public LineArrowheadLength BeginArrowheadLength
        {
            get => End(true, false)?.Length?.InnerText switch { "sm" => LineArrowheadLength.Short, "med" => LineArrowheadLength.Medium, "lg" => LineArrowheadLength.Long, _ => LineArrowheadLength.NotDefined };
            set => End(true, true).Length = value switch { LineArrowheadLength.Short => A.LineEndLengthValues.Small, LineArrowheadLength.Long => A.LineEndLengthValues.Large, _ => A.LineEndLengthValues.Medium };
        }
    }

    /// <summary>Run properties (a:rPr, a:defRPr); unset sizes read as NaN, unset flags as NotDefined.</summary>
    internal sealed class PortionFormat(Func<bool, A.TextCharacterPropertiesType> properties, Func<float> inheritedSize, IPortionFormatEffectiveData effective = null)
        : IPortionFormat, IPortionFormatEffectiveData
    {
        private A.TextCharacterPropertiesType Props => properties(false);

        public IFontData SymbolFont =>
            Props?.GetFirstChild<A.SymbolFont>()?.Typeface?.Value is string face ? new Portion.Font(face) : null;

        public IPortionFormatEffectiveData GetEffective() => effective ?? this;

        TextCapType IPortionFormatEffectiveData.TextCapType =>
            Props?.Capital?.Value == A.TextCapsValues.All ? TextCapType.All
            : Props?.Capital?.Value == A.TextCapsValues.Small ? TextCapType.Small
            : TextCapType.None;

        float IPortionFormatEffectiveData.FontHeight => Props?.FontSize?.Value / 100f ?? inheritedSize();

        public float FontHeight
        {
            get => Props?.FontSize?.Value / 100f ?? float.NaN;
            set => properties(true).FontSize = float.IsNaN(value) ? null : (int)Math.Round(value * 100);
        }

        private static NullableBool Read(BooleanValue value) => value is null ? NullableBool.NotDefined : value.Value ? NullableBool.True : NullableBool.False;
        private static BooleanValue Write(NullableBool value) => value == NullableBool.NotDefined ? null : new BooleanValue(value == NullableBool.True);

        public NullableBool FontBold { get => Read(Props?.Bold); set => properties(true).Bold = Write(value); }
        public NullableBool FontItalic { get => Read(Props?.Italic); set => properties(true).Italic = Write(value); }

        public TextUnderlineType FontUnderline
        {
            // Underline values not listed here, such as dottedHeavy, dashHeavy, dashLong, dotDash
            // or wavyDbl, read as Single in this stub. Aspose.Slides returns the matching
            // TextUnderlineType, for example HeavyDotted for dottedHeavy.
            get => Props?.Underline?.InnerText switch
            {
                null => TextUnderlineType.NotDefined,
                "none" => TextUnderlineType.None,
                "sng" => TextUnderlineType.Single,
                "dbl" => TextUnderlineType.Double,
                "heavy" => TextUnderlineType.Heavy,
                "words" => TextUnderlineType.Words,
                "dotted" => TextUnderlineType.Dotted,
                "dash" => TextUnderlineType.Dashed,
                "wavy" => TextUnderlineType.Wavy,
                _ => TextUnderlineType.Single
            };
            // The heavy and long dashed variants, the dot-dash ones, HeavyWavy and DoubleWavy all
            // fall to the default arm and are written as sng (Single). Aspose.Slides writes each
            // as its own underline value.
            set => properties(true).Underline = value switch
            {
                TextUnderlineType.NotDefined => null,
                TextUnderlineType.None => A.TextUnderlineValues.None,
                TextUnderlineType.Double => A.TextUnderlineValues.Double,
                TextUnderlineType.Heavy => A.TextUnderlineValues.Heavy,
                TextUnderlineType.Words => A.TextUnderlineValues.Words,
                TextUnderlineType.Dotted => A.TextUnderlineValues.Dotted,
                TextUnderlineType.Dashed => A.TextUnderlineValues.Dash,
                TextUnderlineType.Wavy => A.TextUnderlineValues.Wavy,
                _ => A.TextUnderlineValues.Single
            };
        }

        public TextStrikethroughType StrikethroughType
        {
            get => Props?.Strike?.InnerText switch
            {
                null => TextStrikethroughType.NotDefined,
                "noStrike" => TextStrikethroughType.None,
                "dblStrike" => TextStrikethroughType.Double,
                _ => TextStrikethroughType.Single
            };
            set => properties(true).Strike = value switch
            {
                TextStrikethroughType.NotDefined => null,
                TextStrikethroughType.None => A.TextStrikeValues.NoStrike,
                TextStrikethroughType.Double => A.TextStrikeValues.DoubleStrike,
                _ => A.TextStrikeValues.SingleStrike
            };
        }

        /// <summary>a:highlight goes after the fill and effects, before the fonts.</summary>
        public IColorFormat HighlightColor => new ColorFormat(create =>
        {
            var props = properties(create);
            var highlight = props?.GetFirstChild<A.Highlight>();
            if (highlight is not null || !create) return highlight;
            highlight = new A.Highlight();
            var after = props.ChildElements.FirstOrDefault(c => c is A.UnderlineFollowsText or A.Underline or A.UnderlineFillText or A.UnderlineFill
                or A.LatinFont or A.EastAsianFont or A.ComplexScriptFont or A.SymbolFont or A.HyperlinkOnClick or A.HyperlinkOnMouseOver or A.RightToLeft or A.ExtensionList);
            if (after is null) props.AppendChild(highlight);
            else after.InsertBeforeSelf(highlight);
            return highlight;
        });

        public IFillFormat FillFormat => new FillFormat(create => properties(create));

        public IFillFormat UnderlineFillFormat => new FillFormat(create =>
        {
            var props = properties(create);
            var fill = props?.GetFirstChild<A.UnderlineFill>();
            if (fill is not null || !create) return fill;
            fill = new A.UnderlineFill();
            var after = props.ChildElements.FirstOrDefault(c => c is A.LatinFont or A.EastAsianFont or A.ComplexScriptFont or A.SymbolFont or A.HyperlinkOnClick or A.HyperlinkOnMouseOver or A.RightToLeft or A.ExtensionList);
            if (after is null) props.AppendChild(fill);
            else after.InsertBeforeSelf(fill);
            return fill;
        });

        public ILineFormat LineFormat => new LineFormat(create => properties(create));
    }

    public interface IBulletFormat
    {
        short NumberedBulletStartWith { get; set; }
        IColorFormat Color { get; }
        NullableBool IsBulletHardColor { get; set; }
    }

    /// <summary>a:buClr of the paragraph properties; a hard colour is one the paragraph sets itself (a:buClr rather than a:buClrTx).</summary>
    internal sealed class BulletFormat(Func<bool, A.ParagraphProperties> properties) : IBulletFormat
    {
        private A.BulletColor BulletColor(bool create)
        {
            var props = properties(create);
            var color = props?.GetFirstChild<A.BulletColor>();
            if (color is not null || !create) return color;
            props.GetFirstChild<A.BulletColorText>()?.Remove();
            color = new A.BulletColor();
            var after = props.ChildElements.FirstOrDefault(c => c is not (A.LineSpacing or A.SpaceBefore or A.SpaceAfter));
            if (after is null) props.AppendChild(color);
            else after.InsertBeforeSelf(color);
            return color;
        }

        public IColorFormat Color => new ColorFormat(BulletColor);

        /// <summary>The startAt of the paragraph's a:buAutoNum (1 when unset or not numbered).</summary>
        public short NumberedBulletStartWith
        {
            get => (short)(properties(false)?.GetFirstChild<A.AutoNumberedBullet>()?.StartAt?.Value ?? 1);
            set
            {
                if (properties(false)?.GetFirstChild<A.AutoNumberedBullet>() is { } auto) auto.StartAt = value;
            }
        }

        public NullableBool IsBulletHardColor
        {
            get => properties(false)?.GetFirstChild<A.BulletColor>() is not null ? NullableBool.True
                : properties(false)?.GetFirstChild<A.BulletColorText>() is not null ? NullableBool.False : NullableBool.NotDefined;
            set
            {
                if (value == NullableBool.True) BulletColor(true);
                else if (value == NullableBool.False && properties(true) is { } props)
                {
                    props.GetFirstChild<A.BulletColor>()?.Remove();
                    if (props.GetFirstChild<A.BulletColorText>() is null) props.PrependChild(new A.BulletColorText());
                }
            }
        }
    }

    public interface IPictureFillFormat
    {
        ISlidesPicture Picture { get; }
    }

    internal sealed partial class PictureFillFormat(Func<OpenXmlCompositeElement> fill) : IPictureFillFormat
    {
        private OpenXmlCompositeElement Fill() => fill();
    }

    public interface IPictureFrame : IGraphicalObject
    {
        ShapeType ShapeType { get; set; }
        void RemovePlaceholder();
        IPictureFillFormat PictureFormat { get; }
    }

    public interface IRow : IEnumerable<ICell>
    {
        IList<ICell> AsICellCollection { get; }
    }

    public interface IColumn : IEnumerable<ICell>
    {
        double Width { get; set; }
    }
}

namespace Aspose.Slides.SmartArt
{
    using Dsp = DocumentFormat.OpenXml.Office.Drawing;
    using Dgm = DocumentFormat.OpenXml.Drawing.Diagrams;

    public interface ISmartArtNode
    {
        IList<ISmartArtShape> Shapes { get; }
    }

    public interface ISmartArt : IGraphicalObject
    {
        IList<ISmartArtNode> AllNodes { get; }
    }

    public interface ISmartArtShape : IGraphicalObject
    {
        ShapeType ShapeType { get; }
        ITextFrame TextFrame { get; }
        IAdjustValueCollection Adjustments { get; }
        IEffectFormat EffectFormat { get; }
    }

    /// <summary>
    /// A SmartArt frame: nodes are the data model's node points (dgm:pt), their shapes the drawn shapes
    /// (dsp:sp) of the diagram drawing part whose presentation point belongs to the node.
    /// </summary>
    internal sealed class SmartArt(Slide slide, P.GraphicFrame frame) : Shape(slide, frame), ISmartArt
    {
        private Dgm.RelationshipIds Ids => frame.Descendants<Dgm.RelationshipIds>().First();

        private DiagramDataPart Data => slide.Part.TryGetPartById(Ids.DataPart?.Value ?? string.Empty, out var part) ? part as DiagramDataPart : null;

        private DiagramPersistLayoutPart Drawing
        {
            get
            {
                var relId = Data?.DataModelRoot?.Descendants().FirstOrDefault(e => e.LocalName == "dataModelExt")
                    ?.GetAttributes().FirstOrDefault(a => a.LocalName == "relId").Value;
                return relId is not null && slide.Part.TryGetPartById(relId, out var part) ? part as DiagramPersistLayoutPart : null;
            }
        }

        public IList<ISmartArtNode> AllNodes
        {
            get
            {
                var points = Data?.DataModelRoot?.PointList?.Elements<Dgm.Point>().ToList() ?? new List<Dgm.Point>();
                var drawn = Drawing?.Drawing?.Descendants<Dsp.Shape>().ToList() ?? new List<Dsp.Shape>();
                return points.Where(p => p.Type is null || p.Type.Value == Dgm.PointValues.Node)
                    .Select(node =>
                    {
                        var pres = points.Where(p => p.PropertySet?.PresentationElementId?.Value == node.ModelId?.Value).Select(p => p.ModelId?.Value).ToHashSet();
                        return (ISmartArtNode)new Node(drawn.Where(d => pres.Contains(d.ModelId?.Value)).Select(d => (ISmartArtShape)new SmartArtShape(slide, this, d)).ToList());
                    }).ToList();
            }
        }

        private sealed record Node(IList<ISmartArtShape> Shapes) : ISmartArtNode;
    }

    /// <summary>A drawn SmartArt shape; its a:xfrm is relative to the SmartArt frame, so positions add the frame's.</summary>
    internal sealed class SmartArtShape(Slide slide, SmartArt owner, Dsp.Shape shape) : Shape(slide, shape), ISmartArtShape, IShape
    {
        private float OwnX => base.X;
        private float OwnY => base.Y;

        public new float X { get => owner.X + OwnX; set => base.X = value - owner.X; }
        public new float Y { get => owner.Y + OwnY; set => base.Y = value - owner.Y; }

        public new int ZOrderPosition => shape.Parent?.Elements<Dsp.Shape>().ToList().IndexOf(shape) ?? 0;

        /// <summary>
        /// Only seven preset names are mapped in this stub; every other a:prstGeom preset, such as
        /// chevron or homePlate, reads as Other. Aspose.Slides' ShapeType has a member for each
        /// preset geometry and returns it.
        /// </summary>
        public ShapeType ShapeType =>
            ShapeProperties?.GetFirstChild<A.PresetGeometry>()?.Preset?.InnerText switch
            {
                null => ShapeType.NotDefined,
                "rect" => ShapeType.Rectangle,
                "roundRect" => ShapeType.RoundCornerRectangle,
                "ellipse" => ShapeType.Ellipse,
                "triangle" => ShapeType.Triangle,
                "rtTriangle" => ShapeType.RightTriangle,
                "diamond" => ShapeType.Diamond,
                "line" => ShapeType.Line,
                _ => ShapeType.Other
            };

        public ITextFrame TextFrame => shape.TextBody is { } body ? new TextFrame(body, this, null) : null;
        public IAdjustValueCollection Adjustments => new AdjustValueCollection(ShapeProperties);
        public IEffectFormat EffectFormat => new EffectFormat(ShapeProperties);
    }
}
