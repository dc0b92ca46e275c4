using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lornetec.CompareTool.CompareSelector.OneToManyUi
{
    public partial class OneToManySelectorControl: UserControl
    {
        public OneToManySelectorControl()
        {
            InitializeComponent();
        }

        private void OneToManySelectorControl_OnDrop(object sender, DragEventArgs e)
        {
            if (DataContext is OneToManySelectorControlViewModel viewModel)
            {
                viewModel.HandleExternalDrop(e);
            }
        }

        /// <summary>
        /// Delta is applied as pixels directly, so one wheel notch of 120 moves the content 120
        /// pixels.
        /// </summary>
        private void ComparisonScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // ScrollViewer handles pan as we want to be able to get some effect edge pan when scrolling fast
            // then we need to stop the event from bubbling down to Tabs 
            ComparisonScrollViewer.ScrollToVerticalOffset(ComparisonScrollViewer.VerticalOffset - e.Delta);
            // Marking handled stops the parent tabs from also reacting to the wheel.
            e.Handled = true;
        }
    }
}
