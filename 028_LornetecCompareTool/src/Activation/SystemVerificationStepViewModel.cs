/*
 * Wizard step that hosts a system verification control. When the wizard transits to the step, it
 * sets the control's section title and calls OnLoaded. Finish records activation completion, then
 * runs the wizard's finish command.
 */
using System.Threading.Tasks;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.CompareTool.SystemVerificationControl;
using Lornetec.WPF;

namespace Lornetec.CompareTool.Activation
{
    public class SystemVerificationStepViewModel : StepViewModelBase
    {
        private readonly ActivationCompletion _activationCompletion;
        private readonly SystemVerificationControlViewModel _controlViewModel;

        public SystemVerificationStepViewModel(SystemVerificationControlViewModel controlViewModel, ActivationCompletion activationCompletion)
        {
            _activationCompletion = activationCompletion;

            _controlViewModel = controlViewModel;
        }

        public SystemVerificationControlViewModel ControlViewModel => _controlViewModel;

        /// <summary>
        /// A new SafeCommand is created each time the property is read.
        /// </summary>
        public SafeCommand FinishCmd => new SafeCommand(Finish);

        public override async Task OnTransitedTo(TransitionContext transitionContext)
        {
            ControlViewModel.SectionTitle = "Finish setting up the application";
            ControlViewModel.OnLoaded();
        }

        private void Finish()
        {
            // Completion is recorded before the wizard's finish command runs.
            _activationCompletion.Complete();

            TransitionController.FinishCommand.Execute(null);
        }
    }
}
