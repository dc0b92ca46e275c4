/*
 * Shows the usage-statistics onboarding step and binds the constructor's view model as its data
 * context.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.Activation;

public partial class UserStatisticsStepView : UserControl
{
    public UserStatisticsStepView(UserStatisticsStepViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
