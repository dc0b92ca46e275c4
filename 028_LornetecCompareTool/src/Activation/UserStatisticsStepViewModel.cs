using System.Threading.Tasks;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.WPF;

namespace Lornetec.CompareTool.Activation;

/// <summary>
/// Onboarding step that tells the user about usage statistics and lets them opt out. Moving on
/// records that the user has seen the statistics notice (TelemetryAcknowledge).
/// </summary>
public class UserStatisticsStepViewModel : StepViewModelBase
{
    private readonly UserStatisticsControlViewModel _controlViewModel;

    public UserStatisticsStepViewModel(UserStatisticsControlViewModel controlViewModel)
    {
        _controlViewModel = controlViewModel;
    }

    public UserStatisticsControlViewModel ControlViewModel => _controlViewModel;

    public SafeCommand NextCmd => new(Next);

    private void Next()
    {
        TransitionController.NextStepCommand.Execute(null);
    }

    public override Task OnTransitedFrom(TransitionContext transitionContext)
    {
        // Only a forward move counts as having read the notice.
        if (transitionContext.TransitToStep > transitionContext.TransitedFromStep)
        {
            Configuration.Settings.TelemetryAcknowledge.Value = true;
        }

        return base.OnTransitedFrom(transitionContext);
    }
}
