using System.Windows;
using System.Windows.Controls;

namespace Lornetec.CompareTool.Activation
{
    public partial class ActivationSummaryStepView : UserControl
    {
        /// <summary>
        /// The view model is injected and set as DataContext so bindings resolve against it.
        /// </summary>
        public ActivationSummaryStepView(SummaryStepViewModel viewModel) {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
