namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// The inline-rect footprint of a rotated drawing: a quarter turn swaps its width
/// and height.
/// </summary>
internal static class RotatedInlineExtent
{
	/// <summary>
	/// True when the rotation is a quarter turn from upright (within 45 degrees),
	/// taken modulo 180 degrees.
	/// </summary>
	public static bool IsQuarterTurn(double rotationDegrees)
	{
		// C# % keeps the dividend's sign, so -90 gives -90 here; folding into [0, 180) below makes
		// -90 behave like 90 and 270 like 90.
		double turns = rotationDegrees % 180.0;
		if (turns < 0.0)
		{
			turns += 180.0;
		}

		// Half-open band: 45 counts as a quarter turn, 135 does not, so each angle falls on
		// exactly one side.
		return turns >= 45.0 && turns < 135.0;
	}

	/// <summary>
	/// The inline rect footprint for a content width/height pair rotated by the given
	/// degrees. A quarter turn swaps the two when swapping is requested; anything else
	/// keeps the authored pair.
	/// </summary>
	public static (double Width, double Height) Footprint(
		double width,
		double height,
		double rotationDegrees,
		bool swapQuarterTurns)
	{
		return swapQuarterTurns && IsQuarterTurn(rotationDegrees) ? (height, width) : (width, height);
	}

	/// <summary>The rotation carried by any anchored object's content.</summary>
	public static double RotationOf(AnchoredObjectContent content)
	{
		// Unlisted content kinds count as unrotated, so their footprint never swaps.
		return content switch
		{
			AnchoredShapeContent shape => shape.Transform.RotationDegrees,
			AnchoredTextBoxContent textBox => textBox.Transform?.RotationDegrees ?? 0,
			AnchoredTextPathContent path => path.Transform?.RotationDegrees ?? 0,
			AnchoredGroupContent group => group.Transform?.RotationDegrees ?? 0,
			AnchoredPictureContent picture => picture.Drawing.RotationDegrees,
			_ => 0.0,
		};
	}
}
