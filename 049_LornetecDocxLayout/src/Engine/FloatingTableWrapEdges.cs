using System;

using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A floated table's wrap edges: in its own coordinates, the <see cref="TableLayout.GridBounds" /> padded by each side's frame
/// inset unless that side is <c>w:left="none"</c>, that side's border. A frame draws its edges, so wrap from the outside of those
/// edges and clear their ends; a borderless frame places only the grid.
/// Its pad is the pair's unbordered-shape level pad, <see cref="UnborderedEdgePadPoints" />: every shape this model has a pair for
/// wraps within 0.008 pt of the level at its extent, and Acrobat's single read is the same.
/// </summary>
/// <param name="Left">The left wrap edge, −<see cref="TableLayout.GridBounds" />&apos;s <c>Left</c> unless its <see cref="TableModel.Position" />&apos;s <c>LeftFromText</c> padded it with its <see cref="TableBorders.Left" /> frame.</param>
/// <param name="Right">The right wrap edge, symmetric to <see cref="Left" />.</param>
internal readonly record struct FloatingTableWrapEdges(double Left, double Right)
{
	/// <summary>
	/// Derived: one frame line centered on its location reaches 0.375 pt past an edge (Acrobat reads 0.3755). The pair's 0.38032 and 0.377598 shapes all measure 0.375 and 0.3755 in Acrobat; whether the pair's level descends two bit steps across their full extent then (0.3768 against 0.37759998) reads no further than 0.0008 pt here.
	/// </summary>
	public const double UnborderedEdgePadPoints = 0.375;

	/// <summary>ECMA-376 §17.4.56 <c>horzAnchor</c>: "Shall ignore any horizontal text wrapping values specified explicitly or implicitly."</summary>
	public const double MinHorizontalFromTextPoints = 0.5;

	/// <summary>Both wrap edges' pad on each side: the side's frame inset when it draws one, floored at <see cref="UnborderedEdgePadPoints" />, else nothing.</summary>
	public static FloatingTableWrapEdges Of(TableModel table, in TableBorderInsets insets, LayoutCompatibility compatibility)
	{
		// Pads are subtracted first and then added back, so an edge is zero unless the side's
		// frame inset exceeds its pad.
		var leftPad = PadLeft(table);
		var rightPad = PadRight(table);
		var borders = table.Position?.BorderEdgeInsets(in insets, compatibility) ?? default;
		// Example: pad 0.75, drawn border inset 1.5 gives -0.75 + max(1.5, 0.75) = 0.75; a side
		// with no border, or a border under its pad, gives 0.
		return new FloatingTableWrapEdges(-leftPad + ( PadsFrame(table.Borders.Left) ? Math.Max(borders.Left, leftPad) : leftPad ), -rightPad + ( PadsFrame(table.Borders.Right) ? Math.Max(borders.Right, rightPad) : rightPad ));
	}

	/// <summary>
	/// The pad on the table's left: for a text-anchored table its <c>LeftFromText</c> less <see cref="MinHorizontalFromTextPoints" />, floored at zero; otherwise <see cref="UnborderedEdgePadPoints" />.
	/// </summary>
	public static double PadLeft(TableModel table) => table.Position?.HorizontalAnchor == FloatingTableAnchor.Text
		? Math.Max(Lengths.Points(Lengths.Length(table.Position.LeftFromText)) - MinHorizontalFromTextPoints, 0)
		: UnborderedEdgePadPoints;

	/// <inheritdoc cref="PadLeft" />
	public static double PadRight(TableModel table) => table.Position?.HorizontalAnchor == FloatingTableAnchor.Text
		? Math.Max(Lengths.Points(Lengths.Length(table.Position.RightFromText)) - MinHorizontalFromTextPoints, 0)
		: UnborderedEdgePadPoints;

	/// <summary>
	/// Only left and right grow; top and bottom text distances pass through unchanged.
	/// </summary>
	public FloatingDistances Inflate(FloatingDistances fromText) => new(fromText.Top, fromText.Bottom, fromText.Left + Left, fromText.Right + Right);

	/// <summary>
	/// The wrap boundary for paragraph exclusions: <paramref name="gridBounds" /> (<see cref="TableLayout.GridBounds" />) padded by these edges and the table's <c>w:tblpPr</c> text distances (<c>rightFromText</c> etc.).
	/// </summary>
	public LayoutRect WrapBounds(LayoutRect gridBounds, FloatingDistances fromText) => Inflate(fromText).Inflate(gridBounds);

	/// <summary>
	/// Whether the table draws a wrap pad into <paramref name="side" />: any table border other than <see langword="null" /> (<c>w:left="none"</c>) or <c>nil</c>.
	/// Otherwise the compatibility-gated frame-shape lead <see cref="UnborderedEdgePadPoints" />.
	/// </summary>
	private static bool PadsFrame(TableBorder? side) => side is not null && side.Value.Style != OpenXmlValues.Nil;
}
