using Avalonia;
using Avalonia.Controls;
using Lornetec.Tabs.Avalonia.Reorder;
using Control = Avalonia.Controls.Control;

namespace Lornetec.Tabs.Avalonia.Platform;

/// <summary>
/// The follower-window presentation glue (<see cref="IFollowWindowPresenter"/>):
/// offset-to-origin translation with a predicted offset on first show and a
/// correction to the measured first-tab position, over an
/// <see cref="IWindowPositioner"/>, behind the hide/park strategy split.
/// </summary>
internal sealed class FollowWindowPresenter : IFollowWindowPresenter
{
    internal const CarrierHideStrategy DefaultHideStrategy = CarrierHideStrategy.Hide;

    /// <summary>
    /// The park position sits far off-screen, so a parked carrier stays shown but out of view.
    /// </summary>
    internal static readonly PixelPoint ParkPosition = new(-32000, -32000);

    internal static readonly Point FallbackTabOrigin = new(8, 8);

    private readonly IWindowPositioner _positioner;
    private readonly IDragCoordinateMapper _coordinates;

    public FollowWindowPresenter(
        IWindowPositioner positioner,
        CarrierHideStrategy hideStrategy = DefaultHideStrategy,
        IDragCoordinateMapper? coordinates = null)
    {
        _positioner = positioner;
        HideStrategy = hideStrategy;
        _coordinates = coordinates ?? new DragCoordinateMapper();
    }

    public CarrierHideStrategy HideStrategy { get; }

    public Point Show(Window window, TabsControl? carrierTabs, CarrierPlacement? placement)
    {
        // Showing the follower must not steal activation.
        window.ShowActivated = false;
        if (placement is not {} value)
        {
            // No placement: caller-positioned, plain show.
            window.Show();
            return default;
        }

        // Position at the predicted offset before the first show.
        var predictedOffset = PredictedCursorOffset(window, carrierTabs, value);
        // The window is placed before it first appears so it does not flash at a default position.
        _positioner.MoveTo(window, DragCoordinateMapper.OriginFor(value.CursorScreen, predictedOffset, value.Scaling));
        window.Show();
        var windowScaling = _coordinates.WindowScaling(window);

        // No first tab container: the predicted offset alone, in the
        // window's DIP space.
        var firstTabContainer = carrierTabs?.FirstTabContainer;
        if (firstTabContainer is null)
        {
            // Predicted offsets are converted through device pixels so the value returned is in
            // the window's own DIPs, which may differ from the source scaling.
            return _coordinates.ToDip(_coordinates.ToDevice(predictedOffset, value.Scaling), windowScaling);
        }

        // Measured first-tab position + one correction reposition.
        var cursorScreen = DragCoordinateMapper.OriginFor(value.CursorScreen, value.TabGrabOffset, value.Scaling);
        var firstTabOrigin = firstTabContainer.PointToScreen(new Point(0, 0));
        // One correction move closes the gap between the predicted layout and the real one
        // measured after showing.
        if (firstTabOrigin != cursorScreen)
        {
            _positioner.MoveTo(window, window.Position + (cursorScreen - firstTabOrigin));
        }

        // Computed from the final window position, so it reflects any correction move.
        return _coordinates.ToDip((PixelVector)(value.CursorScreen - window.Position), windowScaling);
    }

    public void Hide(Window window)
    {
        if (HideStrategy == CarrierHideStrategy.Hide)
        {
            window.Hide();
            return;
        }

        // Parking keeps the window alive and shown, only moved out of view.
        _positioner.MoveTo(window, ParkPosition);
    }

    public void Reveal(Window window, PixelPoint position)
    {
        if (HideStrategy != CarrierHideStrategy.Hide)
        {
            _positioner.MoveTo(window, position);
            return;
        }

        // Re-show without activating, already at its new position.
        window.ShowActivated = false;
        // Moving before Show keeps the window from reappearing at its old position.
        _positioner.MoveTo(window, position);
        window.Show();
    }

    public void Close(Window window)
    {
        window.Close();
    }

    /// <summary>
    /// The offset estimate before the window is shown: the first tab's
    /// origin relative to the window (when determinable, else a fallback)
    /// shifted by the grab offset within the dragged tab.
    /// </summary>
    private static Point PredictedCursorOffset(Window window, TabsControl? carrierTabs, CarrierPlacement placement)
    {
        var tabOrigin = TabOrigin(window, carrierTabs) ?? FallbackTabOrigin;
        return new Point(
            tabOrigin.X + placement.TabGrabOffset.X,
            tabOrigin.Y + placement.TabGrabOffset.Y);
    }

    /// <summary>The first tab's origin relative to the window, when one is laid out.</summary>
    private static Point? TabOrigin(Window window, TabsControl? carrierTabs)
    {
        if (carrierTabs is null)
        {
            return null;
        }

        // Layout must be current before asking the strip where it lives.
        window.UpdateLayout();
        if (carrierTabs.FirstTabContainer is not { } first)
        {
            return null;
        }

        return first.TranslatePoint(new Point(0, 0), window);
    }
}
