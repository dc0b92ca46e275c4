/*
 * Code-behind that passes external drops to the view model bound as DataContext and makes the
 * mouse wheel scroll the slots list vertically.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Lornetec.CompareTool.CompareSelector.TimelineUi;

public partial class TimelineSelectorControl : UserControl
{
    public TimelineSelectorControl()
    {
        this.InitializeComponent();
    }

    private void HandleExternalDrop(object sender, DragEventArgs e)
    {
        // A drop whose original source is a Thumb or Button is skipped and not passed on.
        if (e.OriginalSource is Thumb or Button)
            return;

        if (DataContext is TimelineSelectorControlViewModel viewModel)
            viewModel.HandleExternalDrop(e);
    }

    private void HandleSlotsScrollViewerMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Don't let the SlotsScrollViewer scroll horizontally with the mouse wheel
        this.SlotsScrollViewer.ScrollToVerticalOffset(this.SlotsScrollViewer.VerticalOffset - e.Delta);
        // Marking it handled keeps other handlers from acting on this wheel event.
        e.Handled = true;
    }
}
