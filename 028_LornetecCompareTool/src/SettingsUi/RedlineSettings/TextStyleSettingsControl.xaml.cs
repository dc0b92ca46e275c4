/*
 * Closes an Expander and its popup when the user clicks outside both of them. Handlers are
 * attached on Loaded and detached on Unloaded. When the pointer leaves either element while the
 * expander is open and is outside both, the control captures the mouse. The next outside click
 * then reaches OutsideControlClick, which collapses the expander if needed and releases capture.
 * Mouse-wheel input is marked handled while the expander is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

/// <summary>
/// TextStyleSettingsControl.xaml 的互動邏輯
/// </summary>
public partial class TextStyleSettingsControl : UserControl
{
    public TextStyleSettingsControl()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void AddCaptureMouseHandler()
    {
        Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, OutsideControlClick);
        Mouse.AddPreviewMouseWheelHandler(this, GlobalCloseRequest);
        Expander.MouseLeave += CaptureMouseRequest;
        ExpanderPopup.MouseLeave += CaptureMouseRequest;
    }

    private void RemoveCaptureMouseHandler()
    {
        Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(this, OutsideControlClick);
        Mouse.RemovePreviewMouseWheelHandler(this, GlobalCloseRequest);
        Expander.MouseLeave -= CaptureMouseRequest;
        ExpanderPopup.MouseLeave -= CaptureMouseRequest;
    }

    public void CaptureMouseRequest(object sender, RoutedEventArgs args)
    {
        // Capture is taken only while the expander is open and the pointer is off both elements;
        // Mouse.GetPosition is passed in as the position function.
        if (Expander.IsExpanded && !IsMouseOverBounds(Mouse.GetPosition))
            CaptureMouse();
    }

    public void OutsideControlClick(object sender, MouseButtonEventArgs e)
    {
        if (!IsMouseOverBounds(e))
            Expander.IsExpanded = false;
        // Capture is released after every such click, whether or not the expander closed.
        ReleaseMouseCapture();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        AddCaptureMouseHandler();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        RemoveCaptureMouseHandler();
    }

    private void GlobalCloseRequest(object sender, MouseWheelEventArgs e)
    {
        // Marking the preview wheel event handled while the expander is open makes ordinary
        // handlers later on the route ignore it.
        if (Expander.IsExpanded) e.Handled = true;
    }

    private bool IsMouseOverBounds(MouseEventArgs mouseEvent)
    {
        return IsMouseOverBounds(p => mouseEvent.GetPosition(p));
    }

    private bool IsMouseOverBounds(Func<IInputElement, Point> position)
    {
        return IsMouseOverBounds(Expander, position) || IsMouseOverBounds(ExpanderPopup, position);
    }

    private static bool IsMouseOverBounds(FrameworkElement frameworkElement,
        Func<IInputElement, Point> position)
    {
        // The bounds are in the element's own coordinates, starting at 0,0. For example, an
        // Expander 200 wide and 30 high does not contain the point (250, 10), so the pointer
        // counts as outside unless the popup contains it.
        var bounds = new Rect(0, 0, frameworkElement.ActualWidth, frameworkElement.ActualHeight);
        return bounds.Contains(position(frameworkElement));
    }
}
