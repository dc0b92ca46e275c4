/*
 * Builds the view from its markup and lets one event handler open or close CombinedDtPopup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

public partial class MultipleComparisonProgress
{
    public MultipleComparisonProgress()
    {
        InitializeComponent();
    }

    private void ToggleCombinedDt(object sender, RoutedEventArgs e)
    {
        // Each call inverts the current state, so repeated clicks alternate between opening and
        // closing.
        CombinedDtPopup.IsOpen = !CombinedDtPopup.IsOpen;
    }
}
