/*
 * Provides an attached IsFocused bool that gives an element keyboard focus when set to true, so a
 * binding can drive focus.
 */
using System.Windows;

namespace Lornetec.CompareTool.CustomControls;

public static class FocusExtension
{
    public static readonly DependencyProperty IsFocusedProperty =
        DependencyProperty.RegisterAttached(
            "IsFocused",
            typeof(bool),
            typeof(FocusExtension),
            new UIPropertyMetadata(false, HandleIsFocusedChanged));

    public static bool GetIsFocused(DependencyObject obj) => (bool)obj.GetValue(IsFocusedProperty);

    public static void SetIsFocused(DependencyObject obj, bool value) => obj.SetValue(IsFocusedProperty, value);

    /// <summary>
    /// Only a change to true focuses; setting false does nothing, and setting true while already
    /// true raises no change, so the value must go false and then true to refocus.
    /// </summary>
    private static void HandleIsFocusedChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
    {
        var control = (UIElement)s;
        if ((bool)e.NewValue)
        {
            control.Focus();
        }
    }
}
