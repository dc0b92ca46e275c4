/*
 * Enums for the document model: breaks, fields, floating objects, fonts, numbering, notes, pages,
 * tabs, tables, text and math. Only LigatureSets assigns values. Every other enum numbers its
 * members from zero in declared order, so the first member is what default(T) or an unset field
 * holds, and reordering or inserting members shifts the numbers of those that follow. The public
 * enums are visible outside the assembly, so changing them also changes what outside callers see.
 */
namespace Lornetec.Docx.Layout.Model;

public enum BreakClear
{
    None,
    Left,
    Right,
    All,
}

public enum BreakKind
{
    Line,
    Page,
    Column,
}

internal enum CompatProvenance
{
    ModeDefault,
    ExplicitFlag,
}

internal enum DelimiterShape
{
    Centered,
    Match,
}

public enum DocGridType
{
    Default,
    Lines,
    LinesAndChars,
    SnapToChars,
}

internal enum DrawingVocabulary
{
    DrawingMl,
    Vml,
}

/// <summary>
/// Page is zero, so an unset field kind reads as Page. Other sits at 2, between NumPages and
/// PageRef, so PageRef through SectionPages take the values 3 to 8.
/// </summary>
public enum FieldKind
{
    Page,
    NumPages,
    Other,
    PageRef,
    Ref,
    NoteRef,
    ListNum,
    DocProperty,
    SectionPages,
}

public enum FloatingAlignment
{
    Offset,
    Left,
    Right,
    Center,
    Top,
    Bottom,
    Inside,
    Outside,
}

/// <summary>
/// Twelve reference frames with Page as zero; the four margin sides and inside/outside margins
/// follow the plain Margin value and are separate members, not flags.
/// </summary>
public enum FloatingRelativeFrom
{
    Page,
    Margin,
    Column,
    Character,
    Paragraph,
    Line,
    LeftMargin,
    RightMargin,
    TopMargin,
    BottomMargin,
    InsideMargin,
    OutsideMargin,
}

/// <summary>
/// None is zero, so a floating object with no wrap setting holds None rather than Square.
/// </summary>
public enum FloatingWrap
{
    None,
    Square,
    Tight,
    Through,
    TopAndBottom,
}

public enum FloatingWrapSide
{
    Both,
    Left,
    Right,
    Largest,
}

internal enum FontFaceStyle
{
    Regular,
    Bold,
    Italic,
    BoldItalic,
}

internal enum FontFamilyClass
{
    Auto,
    Decorative,
    Modern,
    Roman,
    Script,
    Swiss,
}

public enum FontHint
{
    Default,
    EastAsia,
    ComplexScript,
}

internal enum FontPitch
{
    Default,
    Fixed,
    Variable,
}

internal enum FractionType
{
    Bar,
    Skewed,
    Linear,
    NoBar,
}

internal enum HorizontalRuleAlignment
{
    Left,
    Center,
    Right,
}

public enum LevelSuffix
{
    Tab,
    Space,
    Nothing,
}

/// <summary>
/// Bit flags, one bit per set: Standard 1, Contextual 2, Historical 4 and Discretional 8. Any mix
/// is their sum, for example Standard | Historical is 5, and All is 15. None is 0, so HasFlag(None)
/// is true for every value; test for zero instead.
/// </summary>
[Flags]
public enum LigatureSets
{
    None = 0,
    Standard = 1,
    Contextual = 2,
    Historical = 4,
    Discretional = 8,
    All = Standard | Contextual | Historical | Discretional,
}

internal enum LimitLocation
{
    UnderOver,
    SubSup,
}

internal enum LineEndArrow
{
    None,
    Block,
    Classic,
    Open,
    Oval,
    Diamond,
    Stealth,
}

public enum LineNumberRestart
{
    NewPage,
    NewSection,
    Continuous,
}

internal enum MathBreakBinary
{
    Before,
    After,
    Repeat,
}

internal enum MathJustification
{
    Left,
    Right,
    Center,
    CenterGroup,
}

internal enum MathScript
{
    Roman,
    Script,
    Fraktur,
    DoubleStruck,
    SansSerif,
    Monospace,
}

internal enum MathScriptKind
{
    Sub,
    Sup,
    SubSup,
    Pre,
}

internal enum MathStyleKind
{
    Plain,
    Bold,
    Italic,
    BoldItalic,
}

public enum NotePosition
{
    PageBottom,
    BeneathText,
    SectionEnd,
    DocumentEnd,
}

public enum NoteRestart
{
    Continuous,
    EachSection,
    EachPage,
}

public enum NumberAlignment
{
    Left,
    Center,
    Right,
}

/// <summary>
/// Decimal is zero, so an unset format is Decimal, not None (6). Unsupported sits at 7, which puts
/// DecimalZero at 8 and TaiwaneseCountingThousand at 26; anything storing these as integers depends
/// on this order.
/// </summary>
public enum NumberFormat
{
    Decimal,
    LowerLetter,
    UpperLetter,
    LowerRoman,
    UpperRoman,
    Bullet,
    None,
    Unsupported,
    DecimalZero,
    JapaneseCounting,
    IdeographDigital,
    IdeographTraditional,
    IdeographZodiac,
    DecimalEnclosedParen,
    DecimalEnclosedCircle,
    DecimalFullWidth,
    Ordinal,
    CardinalText,
    Hex,
    OrdinalText,
    Chicago,
    ArabicAbjad,
    Hebrew1,
    Hebrew2,
    RussianLower,
    RussianUpper,
    TaiwaneseCountingThousand,
}

public enum PageBorderDisplay
{
    AllPages,
    FirstPage,
    NotFirstPage,
}

public enum PageBorderOffsetFrom
{
    Text,
    Page,
}

public enum PageVerticalAlignment
{
    Top,
    Center,
    Both,
    Bottom,
}

public enum PositionalTabBase
{
    Margin,
    Indent,
}

public enum SectionBreakType
{
    NextPage,
    Continuous,
    EvenPage,
    OddPage,
    NextColumn,
}

internal enum ShapeFillKind
{
    None,
    Solid,
}

internal enum ShapePathVerb
{
    MoveTo,
    LineTo,
    CubicBezierTo,
    QuadraticBezierTo,
    Close,
}

public enum TabAlignment
{
    Left,
    Center,
    Right,
    Decimal,
    Bar,
}

public enum TabLeader
{
    None,
    Dot,
    Hyphen,
    Underscore,
    MiddleDot,
}

public enum TableAnchor
{
    Text,
    Margin,
    Page,
}

/// <summary>
/// Eighteen styles with None as zero; the compound thin/thick styles run from ThinThickSmallGap at
/// 9 to ThinThickThinLargeGap at 17.
/// </summary>
public enum TableBorderStyle
{
    None,
    Single,
    Double,
    Dotted,
    Dashed,
    DotDash,
    DotDotDash,
    DashSmallGap,
    Triple,
    ThinThickSmallGap,
    ThickThinSmallGap,
    ThinThickThinSmallGap,
    ThinThickMediumGap,
    ThickThinMediumGap,
    ThinThickThinMediumGap,
    ThinThickLargeGap,
    ThickThinLargeGap,
    ThinThickThinLargeGap,
}

public enum TableJustification
{
    Left,
    Center,
    Right,
}

public enum TableLayout
{
    Autofit,
    Fixed,
}

/// <summary>
/// None is zero and Inline is last at 8, so an unset table position holds None, not Left.
/// </summary>
public enum TablePositionAlignment
{
    None,
    Left,
    Center,
    Right,
    Inside,
    Outside,
    Top,
    Bottom,
    Inline,
}

public enum TableRowHeightRule
{
    Auto,
    AtLeast,
    Exact,
}

/// <summary>
/// Auto is zero and Nil is a separate last value (3), so an unset width type reads as Auto.
/// </summary>
public enum TableWidthType
{
    Auto,
    Dxa,
    Pct,
    Nil,
}

public enum TextAlignment
{
    Start,
    Center,
    End,
    Justify,
}

internal enum TextBoxVerticalAnchor
{
    Top,
    Center,
    Bottom,
}

public enum TextFrameDropCap
{
    None,
    Drop,
    Margin,
}

public enum TextFrameWrap
{
    Auto,
    Around,
    Tight,
    Through,
    NotBeside,
    None,
}

public enum UnderlineStyle
{
    None,
    Single,
    Words,
    Double,
    Thick,
    Dotted,
    DottedHeavy,
    Dash,
    DashedHeavy,
    DashLong,
    DashLongHeavy,
    DotDash,
    DashDotHeavy,
    DotDotDash,
    DashDotDotHeavy,
    Wave,
    WavyHeavy,
    WavyDouble,
}

/// <summary>
/// Baseline is zero, whereas in VerticalTextAlignment below Auto is zero and Baseline is 1.
/// </summary>
public enum VerticalAlignment
{
    Baseline,
    Superscript,
    Subscript,
}

internal enum VerticalJustification
{
    Top,
    Bottom,
}

internal enum VerticalTextAlignment
{
    Auto,
    Baseline,
    Top,
    Center,
    Bottom,
}
