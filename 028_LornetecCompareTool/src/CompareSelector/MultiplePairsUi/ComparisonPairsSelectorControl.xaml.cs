using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi
{
    /// <summary>
    /// Code-behind for ComparisonPairsSelectorControl that contains logic that belongs more into
    /// the UI layer rather than a separate view model.
    /// </summary>
    public partial class ComparisonPairsSelectorControl : UserControl
    {
        public ComparisonPairsSelectorControl()
        {
            InitializeComponent();
        }

        public ComparisonPairsSelectorControlViewModel? ViewModel => 
            DataContext as ComparisonPairsSelectorControlViewModel;

        private void SortResultLine_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Skip the announcement when the line is cleared, so screen readers only hear real
            // sort results.
            if (string.IsNullOrEmpty(SortResultLine.Text))
            {
                return;
            }

            // Defer so the announcement lands after SortResultLine holds its final text.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
            {
                UIElementAutomationPeer
                    .CreatePeerForElement(SortResultLine)
                    ?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            });
        }

        private void ComparisonPairsSelector_ExternalDropHandler(object sender, DragEventArgs e)
        {
            // Ignore drops that target thumbs or buttons inside the control
            if (e.OriginalSource is Thumb or Button)
            {
                return;
            }
            
            if (DataContext is ComparisonPairsSelectorControlViewModel viewModel)
            {
                // The position is taken relative to the scroll viewer, not the whole grid, so the
                // header rows do not shift the side split.
                viewModel.HandleExternalDrop(e, GetDropSide(e.GetPosition(PairsScrollViewer).X));
            }
        }

        /// <summary>
        /// Determines which side of the pairs list the drop landed on, based on its horizontal
        /// position within the scroll viewer. A drop near the middle returns null.
        /// </summary>
        private Side? GetDropSide(double dropX)
        {
            // For a 400-wide viewport the midpoint is 200: x below 180 is Left, x above 220 is
            // Right, and 180 to 220 inclusive gives null.
            double viewportMidX = PairsScrollViewer.ViewportWidth / 2;
            const double MiddleZone = 20;
            // A drop outside the viewport still resolves to a side, because a negative x counts as
            // Left and an x beyond the width counts as Right.
            if (dropX < viewportMidX - MiddleZone) return Side.Left;
            if (dropX > viewportMidX + MiddleZone) return Side.Right;
            return null;
        }
    }
}
