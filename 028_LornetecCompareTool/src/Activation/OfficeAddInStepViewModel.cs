/*
 * A wizard step with two commands that open help pages about installing add-ins and a command that
 * finishes the wizard. Each property read builds a new SafeCommand around its handler.
 */
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.WPF;

namespace Lornetec.CompareTool.Activation;

public class OfficeAddInStepViewModel : StepViewModelBase
{
    private readonly ActivationCompletion _onboardingCompletion;

    public OfficeAddInStepViewModel(ActivationCompletion activationCompletion)
    {
        _onboardingCompletion = activationCompletion;
    }

    public SafeCommand FinishCmd
    {
        get { return new SafeCommand(Finish); }
    }

    public SafeCommand InstallWordCmd
    {
        get { return new SafeCommand(OpenWordLink); }
    }

    public SafeCommand InstallOutlookCmd
    {
        get { return new SafeCommand(OpenOutlookLink); }
    }

    private void OpenWordLink()
    {
        ActivationHelper.OpenOrderWebpage("https://help.vendor.example/articles/office-add-ins");
    }

    private void OpenOutlookLink()
    {
        ActivationHelper.OpenOrderWebpage("https://help.vendor.example/articles/outlook-add-in");
    }

    private void Finish()
    {
        // Records completion through the shared ActivationCompletion first, then runs the wizard's
        // finish command with a default parameter.
        _onboardingCompletion.Complete();
        TransitionController.FinishCommand.Execute(default);
    }
}
