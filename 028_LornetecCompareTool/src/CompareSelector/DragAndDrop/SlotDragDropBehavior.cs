using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Attached behavior that shows a floating <see cref="DragAdorner"/> above the window content.
/// The adorner follows the cursor while a slot is being dragged and does not depend on the
/// source element.
/// </summary>
/// <remarks>
/// Apply <see cref="EnableDragAdornerProperty"/> to the container that hosts the drag sources.
/// Call <see cref="PrepareSnapshot"/> or <see cref="PrepareIcon"/> before the drag starts.
/// The <see cref="DragAdorner"/> is created lazily on the first drag feedback.
/// File slots use a RenderTargetBitmap snapshot shown at half its size.
/// Icon slots use the given image with an optional badge. Neither is tied to the
/// source slot's geometry.
/// </remarks>
internal static class SlotDragDropBehavior
{
	/// <summary>
	/// Marks a container on which the slot drag-and-drop behaviour should be enabled. The behaviour
	/// is event-driven, and a plain bool is sufficient to switch it on or off.
	/// </summary>
	public static readonly DependencyProperty EnableDragAdornerProperty =
		DependencyProperty.RegisterAttached(
			name: "EnableDragAdorner",
			propertyType: typeof(bool),
			ownerType: typeof(SlotDragDropBehavior),
			defaultMetadata: new PropertyMetadata(
				defaultValue: false,
				propertyChangedCallback: OnEnableDragAdornerChanged));

	/// <summary>Gets the <see cref="EnableDragAdornerProperty"/> value.</summary>
	public static bool GetEnableDragAdorner(DependencyObject obj) =>
		(bool)obj.GetValue(EnableDragAdornerProperty);

	/// <summary>Sets the <see cref="EnableDragAdornerProperty"/> value.</summary>
	public static void SetEnableDragAdorner(DependencyObject obj, bool value) =>
		obj.SetValue(EnableDragAdornerProperty, value);

	/// <summary>
	/// Subscribing on true and unsubscribing on false keeps each container attached at most once
	/// per enable. Setting true twice without a false between would double-subscribe the handlers.
	/// </summary>
	private static void OnEnableDragAdornerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not UIElement uiElement)
			return;

		if ((bool)e.NewValue)
		{
			uiElement.GiveFeedback += OnGiveFeedback;
			uiElement.QueryContinueDrag += OnQueryContinueDrag;
		}
		else
		{
			uiElement.GiveFeedback -= OnGiveFeedback;
			uiElement.QueryContinueDrag -= OnQueryContinueDrag;
		}
	}

	/// <summary>Floating adorner that tracks the cursor; null when no drag is in progress.</summary>
	private static DragAdorner? _dragAdorner;

	/// <summary>Adorner layer the floating image is attached to.</summary>
	private static AdornerLayer? _adornerLayer;

	/// <summary>Window content root used as the adorner host.</summary>
	private static UIElement? _hostUiElement;

	/// <summary>Image shown by the adorner: a rendered slot snapshot or an icon.</summary>
	private static ImageSource? _snapshot;

	/// <summary>Snapshot's logical size (DPI-independent); used to compute the adorner display size.</summary>
	private static Size _snapshotSize;

	/// <summary>Scale applied to the snapshot size to get the adorner's displayed size.</summary>
	private static double _adornerScale = 0.5;

	/// <summary>Optional badge shown on the adorner.</summary>
	private static int? _adornerBadgeCount;

	/// <summary>True for the duration of an active drag that is eligible for the adorner.</summary>
	private static bool _dragAdornerActive;

	/// <summary>
	/// Renders the slot content into a DPI-correct snapshot so the floating adorner can
	/// preserve the dragged tile's composition while still following the cursor freely. The
	/// nearest container with the behaviour enabled is rendered, or the element itself.
	/// </summary>
	internal static void PrepareSnapshot(UIElement element)
	{
		// The nearest ancestor with the behaviour enabled is snapshotted in preference to the
		// element itself, so the whole tile is captured rather than a child the drag began on.
		var frameworkElement = FindOpacityAnimatedContainer(element) ?? element as FrameworkElement;
		if (frameworkElement is null)
			return;

		var size = frameworkElement.RenderSize;
		// A zero-size element cannot back a RenderTargetBitmap. Clearing the snapshot keeps an
		// earlier drag's image from reappearing; the active flag is left as it was.
		if (size.Width <= 0 || size.Height <= 0)
		{
			_snapshot = null;
			return;
		}

		var dpiScale = VisualTreeHelper.GetDpi(frameworkElement);
		// Pixel dimensions are the logical size times the DPI scale. For example, 200x100 at 150%
		// gives a 300x150 bitmap, while _snapshotSize stays 200x100.
		var bitmap = new RenderTargetBitmap(
			(int)(size.Width * dpiScale.DpiScaleX),
			(int)(size.Height * dpiScale.DpiScaleY),
			dpiScale.PixelsPerInchX,
			dpiScale.PixelsPerInchY,
			PixelFormats.Pbgra32);
		bitmap.Render(frameworkElement);
		// Freezing makes the bitmap immutable and usable by the adorner without further changes.
		bitmap.Freeze();

		_snapshot = bitmap;
		_snapshotSize = size;
		// At a scale of 0.5, a 200x100 tile floats as a 100x50 preview.
		_adornerScale = 0.5;
		_adornerBadgeCount = null;
		_dragAdornerActive = true;
	}

	/// <summary>
	/// Prepares a DragAdorner that shows an icon following the cursor.
	/// Used for slots where no visual tile snapshot is available.
	/// </summary>
	internal static void PrepareIcon(ImageSource? icon, double size, int? badgeCount = null)
	{
		if (icon is null || size <= 0)
			return;

		_snapshot = icon;
		_snapshotSize = new Size(size, size);
		_adornerScale = 1.0;
		// A badge is only shown for counts of two or more; null, 0 and 1 all suppress it.
		_adornerBadgeCount = badgeCount is > 1 ? badgeCount : null;
		_dragAdornerActive = true;
	}

	/// <summary>
	/// The adorner is created on the first feedback event rather than at prepare time, so the host
	/// window is resolved from the actual drag source.
	/// </summary>
	private static void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
	{
		if (!_dragAdornerActive)
			return;

		if (sender is not UIElement dragSource)
			return;

		if (_dragAdorner is null && _snapshot is not null)
			CreateDragAdorner(dragSource);

		if (_dragAdorner is not null && _hostUiElement is not null)
		{
			// GiveFeedback carries no position, so the cursor is read in screen coordinates and
			// mapped into the host's space.
			NativeMethods.GetCursorPos(out var screenPos);
			var pos = _hostUiElement.PointFromScreen(new Point(screenPos.X, screenPos.Y));
			_dragAdorner.UpdatePosition(pos);
		}

		// Default drag cursors are suppressed and replaced by a plain arrow, so the adorner image
		// serves as the drag visual.
		e.UseDefaultCursors = false;
		Mouse.SetCursor(Cursors.Arrow);
		e.Handled = true;
	}

	private static void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
	{
		// All adorner state is cleared when the drag ends, either by drop or cancel, so the next
		// drag starts fresh.
		if (e.Action is DragAction.Drop or DragAction.Cancel)
			RemoveAdorner();
	}

	private static void CreateDragAdorner(UIElement contextElement)
	{
		var rootElement = GetWindowContentElement(contextElement);
		// When no host can be found, the snapshot is dropped so later feedback events stop
		// retrying. The drag still runs, but without an adorner.
		if (rootElement is null) { _snapshot = null; return; }

		_adornerLayer = AdornerLayer.GetAdornerLayer(rootElement);
		if (_adornerLayer is null) { _snapshot = null; return; }

		_hostUiElement = rootElement;
		_dragAdorner = new DragAdorner(
			rootElement,
			_snapshot!,
			_snapshotSize.Width * _adornerScale,
			_snapshotSize.Height * _adornerScale,
			_adornerBadgeCount);
		_adornerLayer.Add(_dragAdorner);

		// The image is now owned by the adorner. Clearing it means a second adorner is never built
		// during the same drag.
		_snapshot = null;
	}

	/// <summary>
	/// Window content comes first. Without a Window, the root visual is tried, unwrapping an
	/// AdornerDecorator so its child hosts the layer.
	/// </summary>
	private static UIElement? GetWindowContentElement(UIElement contextElement)
	{
		var window = Window.GetWindow(contextElement);
		if (window?.Content is UIElement content)
			return content;

		if (PresentationSource.FromVisual(contextElement)?.RootVisual is AdornerDecorator decorator)
			return decorator.Child;

		return PresentationSource.FromVisual(contextElement)?.RootVisual as UIElement;
	}

	private static FrameworkElement? FindOpacityAnimatedContainer(DependencyObject? source)
	{
		for (var current = source; current is not null; current = VisualTreeHelper.GetParent(current))
		{
			if (current is FrameworkElement element && GetEnableDragAdorner(element))
				return element;
		}

		return null;
	}

	internal static void RemoveAdorner()
	{
		if (_dragAdorner is not null && _adornerLayer is not null)
			_adornerLayer.Remove(_dragAdorner);

		_dragAdorner = null;
		_adornerLayer = null;
		_hostUiElement = null;
		_snapshot = null;
		// The scale is reset to the snapshot default of 0.5, because PrepareIcon sets 1.0.
		_adornerScale = 0.5;
		_adornerBadgeCount = null;
		_dragAdornerActive = false;
	}

}
