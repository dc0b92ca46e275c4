/*
 * Attached property that turns any UIElement into a drag handle for a window. Setting it hooks the
 * element's left-button-down event, and each press then calls DragMove on whatever Window the
 * property holds at that moment.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Lornetec.CompareTool.CustomControls;

public static class WindowDragBehavior
{
    public static readonly DependencyProperty LeftMouseButtonDrag = DependencyProperty.RegisterAttached
        ("LeftMouseButtonDrag", typeof(Window), typeof(WindowDragBehavior),
            new UIPropertyMetadata((obj, args) =>
            {
                if (obj is UIElement element)
                {
                    // Removing before adding keeps exactly one handler when the property is set
                    // again, so reassigning it does not make DragMove run twice per press.
                    element.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                    element.MouseLeftButtonDown += OnMouseLeftButtonDown;
                }
            }));

    public static Window? GetLeftMouseButtonDrag(DependencyObject obj)
    {
        return (Window)obj.GetValue(LeftMouseButtonDrag);
    }

    public static void SetLeftMouseButtonDrag(DependencyObject obj, Window? window)
    {
        obj.SetValue(LeftMouseButtonDrag, window);
    }

    private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not UIElement element)
        {
            return;
        }

        // After the value is cleared to null the handler stays attached, but this test fails, so
        // presses do nothing.
        if (element.GetValue(LeftMouseButtonDrag) is Window window)
        {
            window.DragMove();
        }
    }
}
