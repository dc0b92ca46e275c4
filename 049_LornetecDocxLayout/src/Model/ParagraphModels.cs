using System;

namespace Lornetec.Docx.Layout.Model
	{
	/// <summary>
	/// Placement of a text frame or drop cap: horizontal and vertical alignment
	/// or offset against an anchor, the frame's size, its wrap and spacing to the
	/// surrounding text, and the drop-cap settings.
	/// </summary>
	public sealed record TextFrameProperties
		{
		/// <summary>Horizontal alignment keyword.</summary>
		public TablePositionAlignment XAlign { get; init; }

		/// <summary>Anchor band the x alignment and offset are relative to.</summary>
		public TableAnchor HAnchor { get; init; }

		/// <summary>Absolute x offset in points from the anchor.</summary>
		public double? XOffsetPoints { get; init; }

		/// <summary>Vertical alignment keyword.</summary>
		public TablePositionAlignment YAlign { get; init; }

		/// <summary>Anchor band the y alignment and offset are relative to.</summary>
		public TableAnchor VAnchor { get; init; }

		/// <summary>
		/// Absolute y offset in points from the anchor.
		/// </summary>
		public double? YOffsetPoints { get; init; }

		/// <summary>Fixed frame width, in points.</summary>
		public double? WidthPoints { get; init; }

		/// <summary>Frame height, in points.</summary>
		public double? HeightPoints { get; init; }

		/// <summary>Wrap side.</summary>
		public TextFrameWrap Wrap { get; init; }

		/// <summary>
		/// Horizontal and vertical gap between the frame and the surrounding text, in points.
		/// Unlike the offsets these are not nullable, so an unset gap is 0.
		/// </summary>
		public double HSpacePoints { get; init; }
		public double VSpacePoints { get; init; }

		/// <summary>Drop-cap kind of the frame.</summary>
		public TextFrameDropCap DropCap { get; init; }

		/// <summary>For a drop cap: how many text lines the dropped letter spans.</summary>
		public int? LineCount { get; init; }
		}

	/// <summary>
	/// One side of a paragraph border: line style, width, distance from the
	/// text, colour and shadow.
	/// </summary>
	public readonly record struct ParagraphBorder(
		TableBorderStyle Style,
		double WidthPoints,
		double SpacePoints,
		string ColorHex,
		bool Shadow = false)
		{
		/// <summary>True unless the side's style is none.</summary>
		public bool IsVisible => Style is not TableBorderStyle.None;

		/// <summary>Outward extent of the stroke, 0 for none.</summary>
		public double ExtentPoints => IsVisible ? BorderExtent.Of(Style, WidthPoints) : 0;
		}

	/// <summary>
	/// Per-side paragraph borders, plus the border drawn between neighbouring
	/// paragraphs.
	/// </summary>
	public sealed record ParagraphBorders
		{
		/// <summary>
		/// A null side is unset. A side that is present with style None draws nothing, since
		/// IsVisible is false and ExtentPoints is 0.
		/// </summary>
		public ParagraphBorder? Top { get; init; }
		public ParagraphBorder? Left { get; init; }
		public ParagraphBorder? Bottom { get; init; }
		public ParagraphBorder? Right { get; init; }
		public ParagraphBorder? Between { get; init; }
		}

	/// <summary>
	/// Sets how LineSpacing.Value is read. Under Auto it is a factor, so 1.5 gives one and a half
	/// single lines. Under the other two rules it is a height.
	/// </summary>
	public enum LineSpacingRule
		{
		/// <summary>Value is a multiple of a single line.</summary>
		Auto,
		/// <summary>A floor: the line grows to fit taller content, never shrinks.</summary>
		AtLeast,
		/// <summary>A fixed height.</summary>
		Exact,
		}

	/// <summary>Gap between the baselines of consecutive lines, under a Word rule.</summary>
	public readonly record struct LineSpacing(LineSpacingRule Rule, double Value)
		{
		/// <summary>Single spacing: one full line, the layout default.</summary>
		public static LineSpacing Single { get; } = new(LineSpacingRule.Auto, 1.0);
		}
	}
