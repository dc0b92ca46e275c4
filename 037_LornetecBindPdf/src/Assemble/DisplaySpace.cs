using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// A page's display space — origin top-left, y down, the visible box's width and height
/// after rotation — together with the transforms between it and PDF user space.
/// </summary>
/// <remarks>
/// Built from the visible box by <see cref="Lornetec.Bind.Pdf.PigSpace.ToUser"/>, so
/// display space and page-box coordinates agree by construction.
/// </remarks>
internal readonly record struct DisplaySpace(double Width, double Height, Affine ToUser)
{
	/// <summary>A page's display space.</summary>
	public static DisplaySpace Of(QPdfPage page)
	{
		var box = page.VisibleBox;
		var toUser = PigSpace.ToUser(box.MinX, box.MinY, box.MaxX, box.MaxY, page.Rotate);
		// The size is taken from the unrotated box, and the line below swaps it for quarter turns.
		var w = box.MaxX - box.MinX;
		var h = box.MaxY - box.MinY;
		// Rotate is normalised into 0..359, so -90 counts as 270. Quarter turns swap the sides: a
		// 612×792 box at -90 becomes 792×612.
		var (dw, dh) = ((page.Rotate % 360 + 360) % 360) is 90 or 270 ? (h, w) : (w, h);
		return new(dw, dh, toUser);
	}

	/// <summary>The user-to-display transform (identity when it can't be inverted).</summary>
	public Affine ToDisplay => ToUser.Inverse() ?? Affine.Identity;

	/// <summary>A display-space transform re-expressed in user space.</summary>
	public Affine InUserSpace(Affine display) => ToDisplay.Then(display).Then(ToUser);
}
