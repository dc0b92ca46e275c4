/*
 * Code-behind for the trial activation step view; it builds the XAML content and binds it to the
 * injected view model.
 */
using System.Reflection;
using System.Windows.Controls;

namespace Lornetec.CompareTool.Activation;

[ObfuscationAttribute(Feature = "renaming", Exclude = true)]
public partial class ActivationTrialStepView : UserControl
{
    public ActivationTrialStepView(ActivationTrialStepViewModel viewModel)
    {
        InitializeComponent();
        
        DataContext = viewModel;
    }
}
