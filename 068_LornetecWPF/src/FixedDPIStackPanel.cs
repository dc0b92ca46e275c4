using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lornetec.WPF;

/// <summary>
///     A StackPanel that maintains its size independent of DPI changes.
///     It does that by setting the LayoutTransform based on the DPI at launch.
///     When the DPI changes, it'll add a transform to preserve that initial scale.
///     Also, note that this will use a guess for the DPI based on the initial DPI from Loaded.
///     That might not be the actual DPI in all cases, but the first time there's a DPI change,
///     we'll use whatever viewer's DPI that turns out to be instead of a guess.
/// </summary>
/// <remarks>
///     For more details see https://stackoverflow.com/questions/13202386/why-does-visual-layouttransform-
///     produce-dimensions-that-are-bigger-than-expected.
/// </remarks>
public class FixedDPIStackPanel : StackPanel
{
    /// <summary>
    /// WPF's reference DPI, where one device-independent unit equals one pixel.
    /// </summary>
    public const double DefaultDPI = 96;
    /// <summary>
    /// Null until Loaded finds a presentation source; until then the scale properties report 1.
    /// </summary>
    private double? InitialDPIHorizontal;
    private double? InitialDPIVertical;

    /// <summary>
    ///     A guess for what the dpi was initially before we knew better.
    /// </summary>
    public static readonly DependencyProperty DPIProperty = DependencyProperty.Register(nameof(DPI),
        typeof(double),
        typeof(FixedDPIStackPanel),
        new PropertyMetadata(DefaultDPI, DPIChanged));

    public FixedDPIStackPanel()
    {
        Loaded += HandleLoaded;
    }

    /// <summary>
    ///     A guess for what the dpi was initially before we knew better.
    /// </summary>
    public double DPI
    {
        get => (double)GetValue(DPIProperty);
        set
        {
            if (DPI == value)
            {
                return;
            }

            SetValue(DPIProperty, value);
        }
    }

    /// <summary>
    /// Example: DPI 144 with initial 96 gives 1.5.
    /// </summary>
    public double ScaleHorizontal => DPI / InitialDPIHorizontal ?? 1;

    public double ScaleVertical => DPI / InitialDPIVertical ?? 1;

    private static void DPIChanged(DependencyObject c, DependencyPropertyChangedEventArgs d)
    {
        ((FixedDPIStackPanel)c).DPIChanged((double)d.NewValue);
    }

    /// <summary>
    /// Ignored before Loaded, since the initial DPI is needed to factor out; HandleLoaded then
    /// applies the current DPI.
    /// </summary>
    private void DPIChanged(double obj)
    {
        if (InitialDPIHorizontal != null && InitialDPIVertical != null)
        {
            LayoutTransform = MakeScale(InitialDPIHorizontal.Value, InitialDPIVertical.Value, obj);
        }
    }

    /// <summary>
    /// Example: initial 144, new 96 gives 0.667 on that axis, so the panel keeps its launch-time
    /// physical size.
    /// </summary>
    private static ScaleTransform MakeScale(double horizontalOriginal, double verticalOriginal, double newDPI)
    {
        // Scale to the new value but factoring out the original.
        // This way we don't need to keep track of our current scaled value.
        return new ScaleTransform(newDPI / horizontalOriginal, newDPI / verticalOriginal);
    }

    private void HandleLoaded(object _, RoutedEventArgs __)
    {
        var source = PresentationSource.FromVisual(this);
        // Not yet in a visual tree with a target; the initial DPI stays unknown and no transform
        // is applied.
        if (source?.CompositionTarget == null)
        {
            return;
        }

        var transform = source.CompositionTarget.TransformToDevice;
        // TransformToDevice M11/M22 are the device scale factors, e.g. 1.5 means 144 DPI.
        InitialDPIHorizontal = transform.M11 * DefaultDPI;
        InitialDPIVertical = transform.M22 * DefaultDPI;
        LayoutTransform = MakeScale(InitialDPIHorizontal.Value, InitialDPIVertical.Value, DPI);
    }
}
