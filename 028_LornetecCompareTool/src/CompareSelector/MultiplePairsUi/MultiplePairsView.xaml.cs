/*
 * Setting Observe to true subscribes the element to SizeChanged and seeds ObservedHeight at once.
 * Each later resize overwrites it, and setting Observe to false unsubscribes.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

/// <summary>
/// Attached properties that mirror the rendered height of an element.
/// WPF only exposes ActualHeight as read-only, so a SizeChanged handler
/// copies it onto a bindable attached property.
/// </summary>
internal static class SizeObserver
{
    /// <summary>
    /// NaN marks that no height has been recorded yet.
    /// </summary>
    public static readonly DependencyProperty ObservedHeightProperty = DependencyProperty.RegisterAttached(
        "ObservedHeight",
        typeof(double),
        typeof(SizeObserver),
        new FrameworkPropertyMetadata(double.NaN));

    public static readonly DependencyProperty ObserveProperty = DependencyProperty.RegisterAttached(
        "Observe",
        typeof(bool),
        typeof(SizeObserver),
        new PropertyMetadata(false, OnObserveChanged));

    public static double GetObservedHeight(DependencyObject obj) => (double)obj.GetValue(ObservedHeightProperty);
    public static void SetObservedHeight(DependencyObject obj, double value) => obj.SetValue(ObservedHeightProperty, value);
    public static bool GetObserve(DependencyObject obj) => (bool)obj.GetValue(ObserveProperty);
    public static void SetObserve(DependencyObject obj, bool value) => obj.SetValue(ObserveProperty, value);

    private static void OnObserveChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        // Only a FrameworkElement has SizeChanged and RenderSize, so other targets are ignored.
        if (dependencyObject is not FrameworkElement element)
            return;

        if ((bool)e.NewValue)
        {
            // The callback fires only on a real value change, so setting true twice does not
            // subscribe twice.
            element.SizeChanged += OnSizeChanged;
            // Seeds the value now, because SizeChanged only fires on a later resize; an element
            // not yet laid out gives 0.
            element.SetValue(ObservedHeightProperty, element.RenderSize.Height);
        }
        else
        {
            // After unsubscribing, ObservedHeight keeps its last value.
            element.SizeChanged -= OnSizeChanged;
        }
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is FrameworkElement element)
            element.SetValue(ObservedHeightProperty, element.RenderSize.Height);
    }
}
