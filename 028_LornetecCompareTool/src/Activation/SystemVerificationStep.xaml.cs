/*
 * Wizard step view that binds the supplied SystemVerificationStepViewModel as its DataContext.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.Activation
{
    public partial class SystemVerificationStep : UserControl
    {
        public SystemVerificationStep(SystemVerificationStepViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
