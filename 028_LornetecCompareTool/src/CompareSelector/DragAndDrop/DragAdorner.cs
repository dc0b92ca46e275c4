using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Floating image drawn above the window content that follows the cursor during a drag, with an
/// optional count badge in its top-right corner.
/// </summary>
internal sealed class DragAdorner : Adorner
{
	private const double BadgeRadius = 10;

	private readonly ImageSource _image;
	private readonly double _width;
	private readonly double _height;
	private readonly int? _badgeCount;
	private Point _position;

	public DragAdorner(UIElement adornedElement, ImageSource image, double width, double height, int? badgeCount)
		: base(adornedElement)
	{
		_image = image;
		_width = width;
		_height = height;
		_badgeCount = badgeCount;
		// The adorner must never take the drop or the mouse from the elements below it.
		IsHitTestVisible = false;
	}

	/// <summary>
	/// Moves the image so the cursor sits at its centre; <paramref name="position"/> is in the
	/// adorned element's coordinates.
	/// </summary>
	public void UpdatePosition(Point position)
	{
		_position = position;
		InvalidateVisual();
	}

	protected override void OnRender(DrawingContext drawingContext)
	{
		var topLeft = new Point(_position.X - _width / 2, _position.Y - _height / 2);
		drawingContext.PushOpacity(0.8);
		drawingContext.DrawImage(_image, new Rect(topLeft, new Size(_width, _height)));
		drawingContext.Pop();

		if (_badgeCount is not { } count)
			return;

		var centre = new Point(topLeft.X + _width, topLeft.Y);
		drawingContext.DrawEllipse(Brushes.SteelBlue, null, centre, BadgeRadius, BadgeRadius);

		var text = new FormattedText(
			count.ToString(CultureInfo.CurrentCulture),
			CultureInfo.CurrentCulture,
			FlowDirection.LeftToRight,
			new Typeface("Segoe UI"),
			11,
			Brushes.White,
			VisualTreeHelper.GetDpi(this).PixelsPerDip);
		drawingContext.DrawText(text, new Point(centre.X - text.Width / 2, centre.Y - text.Height / 2));
	}
}
