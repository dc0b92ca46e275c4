/*
 * Defines the immutable objects that metafile playback keeps: brushes, pens with optional custom
 * caps, paths, region trees, fonts, string formats, image references, image attributes and a
 * placeholder for objects that failed. All except the cap and region-node helpers derive from
 * PlusObject, so they can be stored and looked up as one kind. Every property is init-only, so an
 * object is fully set up by its initializer and doesn't change afterwards. Pens hold their brush
 * directly, and regions hold a tree of nodes.
 */
using System.Linq;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

internal sealed class PlusBrush : PlusObject
{
    public PlusBrushKind Kind { get; init; }
    public SKColor Color { get; init; }
    public SKColor Back { get; init; }
    public int HatchStyle { get; init; }
    public int WrapMode { get; init; }
    public SKMatrix? Transform { get; init; }
    public SKRect Rect { get; init; }
    public SKColor[] Colors { get; init; } = [];
    public float[] Positions { get; init; } = [];
    public bool GammaCorrected { get; init; }
    public SKPoint Center { get; init; }
    public SKColor CenterColor { get; init; }
    public SKColor[] Surround { get; init; } = [];
    public SKPath? Boundary { get; init; }
    public SKPoint? Focus { get; init; }
    public byte[]? TextureImage { get; init; }

    /// <summary>
    /// Solid and hatch brushes count as opaque only when every colour they paint has alpha 255.
    /// Linear gradients also need WrapMode other than 4, and an empty Colors array passes the alpha
    /// check. Every other kind reports false, even if its colours are opaque.
    /// </summary>
    public bool IsOpaque =>
        Kind switch
        {
            PlusBrushKind.Solid => Color.Alpha == 255,
            PlusBrushKind.Hatch => Color.Alpha == 255 && Back.Alpha == 255,
            PlusBrushKind.LinearGradient => Colors.All(c => c.Alpha == 255) && WrapMode != 4,
            _ => false,
        };

    /// <summary>
    /// Only Kind and Color are set; every other property keeps its default, such as empty colour
    /// arrays and a null transform.
    /// </summary>
    public static PlusBrush SolidColor(SKColor color) => new() { Kind = PlusBrushKind.Solid, Color = color };
}

internal sealed class PlusCustomCap
{
    public bool IsArrow { get; init; }
    public float ArrowWidth { get; init; }
    public float ArrowHeight { get; init; }
    public float MiddleInset { get; init; }
    public bool Filled { get; init; }
    public float BaseInset { get; init; }
    /// <summary>
    /// Defaults to 1 so an unset cap leaves its width unchanged.
    /// </summary>
    public float WidthScale { get; init; } = 1f;
    public SKPath? FillPath { get; init; }
    public SKPath? LinePath { get; init; }
}

internal sealed class PlusPen : PlusObject
{
    public float Width { get; init; }
    public int Unit { get; init; }
    public SKMatrix? Transform { get; init; }
    public PlusLineCap StartCap { get; init; }
    public PlusLineCap EndCap { get; init; }
    public int Join { get; init; }
    /// <summary>
    /// Unless the initializer sets it, the miter limit is 10.
    /// </summary>
    public float MiterLimit { get; init; } = 10f;
    public int LineStyle { get; init; }
    public int DashCap { get; init; }
    public float DashOffset { get; init; }
    public float[] DashPattern { get; init; } = [];
    public int Alignment { get; init; }
    public bool Compound { get; init; }
    public PlusCustomCap? CustomStart { get; init; }
    public PlusCustomCap? CustomEnd { get; init; }
    /// <summary>
    /// Required, so every pen is created with a brush and Brush is never left null.
    /// </summary>
    public required PlusBrush Brush { get; init; }
}

internal sealed class PlusPathObject(SKPath path) : PlusObject
{
    public SKPath Path { get; } = path;
}

/// <summary>
/// Tree node whose Type holds either a combine code from 1 to 5 or a leaf code from 0x10000000 up;
/// the two ranges don't overlap, so one field tells them apart.
/// </summary>
internal sealed class PlusRegionNode
{
    public const uint And = 1;
    public const uint Or = 2;
    public const uint Xor = 3;
    public const uint Exclude = 4;
    public const uint Complement = 5;
    public const uint RectNode = 0x10000000;
    public const uint PathNode = 0x10000001;
    public const uint Empty = 0x10000002;
    public const uint Infinite = 0x10000003;

    public uint Type { get; init; }
    public SKRect Rect { get; init; }
    public SKPath? Path { get; init; }
    public PlusRegionNode? Left { get; init; }
    public PlusRegionNode? Right { get; init; }
}

internal sealed class PlusRegion(PlusRegionNode root) : PlusObject
{
    public PlusRegionNode Root { get; } = root;
}

internal sealed class PlusFont : PlusObject
{
    public float EmSize { get; init; }
    public int Unit { get; init; }
    public int Style { get; init; }
    public required string Family { get; init; }

    /// <summary>
    /// Style is a bit set read by these four flags; for example, Style 0x05 gives Bold and
    /// Underline true and the other two false.
    /// </summary>
    public bool Bold => (Style & 0x01) != 0;
    public bool Italic => (Style & 0x02) != 0;
    public bool Underline => (Style & 0x04) != 0;
    public bool Strikeout => (Style & 0x08) != 0;
}

internal sealed class PlusStringFormat : PlusObject
{
    /// <summary>
    /// Bit masks meant to be OR-ed together in Flags.
    /// </summary>
    public const uint DirectionRightToLeft = 0x00000001;
    public const uint DirectionVertical = 0x00000002;
    public const uint MeasureTrailingSpaces = 0x00000800;
    public const uint NoWrap = 0x00001000;
    public const uint LineLimit = 0x00002000;
    public const uint NoClip = 0x00004000;

    /// <summary>
    /// One shared instance with both margins at 1/6 and every other property at its default,
    /// including Tracking 1.
    /// </summary>
    private static readonly PlusStringFormat generic = new()
    {
        LeadingMargin = 1f / 6,
        TrailingMargin = 1f / 6,
    };

    public static PlusStringFormat GenericDefault => generic;

    public uint Flags { get; init; }
    public int Alignment { get; init; }
    public int LineAlignment { get; init; }
    public int HotkeyPrefix { get; init; }
    public float LeadingMargin { get; init; }
    public float TrailingMargin { get; init; }
    public float Tracking { get; init; } = 1f;
    public float FirstTabOffset { get; init; }
    public float[] TabStops { get; init; } = [];
}

/// <summary>
/// Keeps the record index and an optional continued object rather than decoded pixels.
/// </summary>
internal sealed class PlusImage(int recordIndex, EmfPlusContinuedObject? continued, bool isMetafile) : PlusObject
{
    public int RecordIndex { get; } = recordIndex;
    public EmfPlusContinuedObject? Continued { get; } = continued;
    public bool IsMetafile { get; } = isMetafile;
}

internal sealed class PlusImageAttributes(int wrapMode, uint clampColor) : PlusObject
{
    public int WrapMode { get; } = wrapMode;
    public uint ClampColor { get; } = clampColor;
}

/// <summary>
/// Stands in for an object that could not be built and keeps the reason text.
/// </summary>
internal sealed class PlusBrokenObject(string reason) : PlusObject
{
    public string Reason { get; } = reason;
}
