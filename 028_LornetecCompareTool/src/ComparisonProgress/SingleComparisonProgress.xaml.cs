/*
 * Code-behind for the single-comparison progress view; its constructor only loads the XAML-defined
 * layout.
 */
#region

using System.Windows.Controls;

#endregion

namespace Lornetec.CompareTool.ComparisonProgress
{
    /// <summary>
    /// Interaction logic for SingleComparisonProgress.xaml
    /// </summary>
    public partial class SingleComparisonProgress : UserControl
    {
        public SingleComparisonProgress()
        {
            InitializeComponent();
        }

    }
}
