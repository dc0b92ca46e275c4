/*
 * Drives the first page of the activation wizard, where the user enters a product key, starts a
 * trial or chooses to purchase. Each command records its choice in ActivationFlow and asks the
 * transition controller for the next step. OnTransitedFrom reads that choice and does one of three
 * things: it redirects to the step registered under the flow's name, runs key activation, or
 * aborts. An ActivationDetails object travels in the shared context so later steps can read it.
 * When a failed key is pending, the key box is locked and that key is activated instead.
 */
extern alias activation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WPFSafeCommand = Lornetec.WPF.SafeCommand;
using System.Threading.Tasks;
using Lornetec.WPF;
using Lornetec.CompareTool;
using Lornetec.Culture;
using Lornetec.Json;
using Lornetec.CompareTool.MvvmWizard;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.Activation;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetFramework.Windows;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation;
using Lornetec.Licensing.Validation;

namespace Lornetec.CompareTool.Activation
{
    public class ActivationInitialStepViewModel : BaseActivationStep
    {
        private bool _isMaskFull;
        private bool _productKeyEnabled;
        private string _productKey;

        private readonly NotificationState _notificationState;
        private readonly WPFSafeCommand _startTrialCmd;
        private readonly WPFSafeCommand _activateCmd;
        private readonly WPFSafeCommand _purchaseCmd;
        /// <summary>
        /// Set by the commands and by the ProductKey setter; it is only read when the wizard moves
        /// away from this step.
        /// </summary>
        private ActivationFlow _activationFlow;

        public ActivationInitialStepViewModel(ILicenseActivator licenseActivator, IOfflineLicenseValidator licenseValidator, 
            IDispatcherWrapper dispatcherWrapper, IDialogService dialogService, NotificationState notificationState, 
            ILicenseActivationSettings activationSettings)
            : base(licenseActivator, licenseValidator, dispatcherWrapper, dialogService, activationSettings)
        {
            _notificationState = notificationState;

            _startTrialCmd = new WPFSafeCommand(StartTrial);
            _purchaseCmd = new WPFSafeCommand(Purchase);
            _activateCmd = new WPFSafeCommand(Activate, CanActivate);
        }

        private bool CanActivate()
        {
            return IsProductKeyValid(ProductKey);
        }

        public WPFSafeCommand StartTrialCmd { get { return _startTrialCmd; } }
        public WPFSafeCommand ActivateCmd { get { return _activateCmd; } }
        public WPFSafeCommand PurchaseCmd { get { return _purchaseCmd; } }

        public bool ProductKeyEnabled {
            get { return _productKeyEnabled; }
            set { _productKeyEnabled = value;  OnPropertyChanged("ProductKeyEnabled"); }
        }

        public string ProductKey {
            get { return _productKey; }
            set {
                // A non-blank key switches the flow to ProductKey, and a blank or null one
                // switches it back to InitialStep, so moving forward with a typed key activates it
                // even without the Activate command.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ActivationFlow = ActivationFlow.ProductKey;
                }
                else
                {
                    ActivationFlow = ActivationFlow.InitialStep;
                }
                _productKey = value; OnPropertyChanged("ProductKey");
                // Raises a change for ActivateCmd so bindings re-read the command after each key
                // edit.
                OnPropertyChanged("ActivateCmd");
            }
        }

        public bool IsMaskFull {
            get { return _isMaskFull; }
            set { _isMaskFull = value;  OnPropertyChanged("IsMaskFull"); }
        }

        private void Activate()
        {
            ActivationFlow = ActivationFlow.ProductKey;
            TransitionController.NextStepCommand.Execute(this);
        }

        public ActivationFlow ActivationFlow { get => _activationFlow; private set => _activationFlow = value; }

        private void Purchase()
        {
            ActivationFlow = ActivationFlow.PurchaseStep;
            TransitionController.NextStepCommand.Execute(this);
        }

        private void StartTrial()
        {
            ActivationFlow = ActivationFlow.TrialStep;
            TransitionController.NextStepCommand.Execute(this);
        }

        public override Task OnTransitedTo(TransitionContext transitionContext)
        {
            // Reset first, but the ProductKey assignment below overwrites it: a failed key leaves
            // the flow at ProductKey, while null leaves it at InitialStep.
            ActivationFlow = ActivationFlow.InitialStep;

            if (!string.IsNullOrWhiteSpace(_notificationState.FailedKey)) 
            {
                // The box shows this fixed mask and is disabled; GetProductKey supplies the
                // pending failed key when activation runs.
                var danger = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";
                
                ProductKey = danger;
                ProductKeyEnabled = false;
            }
            else
            {
                ProductKey = null;
                ProductKeyEnabled = true;
            }
            return base.OnTransitedTo(transitionContext);
        }

        //dispatch to the right step
        public override async Task OnTransitedFrom(TransitionContext transitionContext)
        {
            // Only forward transitions, or ones to the same index, are dispatched; moving back
            // skips all of this and the base handler.
            if (transitionContext.TransitToStep >= transitionContext.TransitedFromStep)
            {
                const string activationDetailsKey = "ActivationDetails";
                transitionContext.SharedContext.TryGetValue(activationDetailsKey, out object details);
                var activationDetails = details as ActivationDetails;
                // A missing or wrongly typed entry is replaced by a fresh object, which is written
                // back to the shared context below.
                if (activationDetails == null)
                {
                    activationDetails = new ActivationDetails();
                }

                switch (ActivationFlow)
                {
                    case ActivationFlow.TrialStep:
                        // Looks up the step index whose registered name is the enum value's string
                        // form; First throws if no step has that name.
                        var trialIndex = (from x in transitionContext.StepIndices
                                          where x.Value == ActivationFlow.TrialStep.ToString()
                                          select x.Key).First();
                        transitionContext.TransitToStep = trialIndex;
                        break;
                    case ActivationFlow.PurchaseStep:
                        var purchaseIndex = (from x in transitionContext.StepIndices
                                             where x.Value == ActivationFlow.PurchaseStep.ToString()
                                             select x.Key).First();
                        transitionContext.TransitToStep = purchaseIndex;
                        break;
                    case ActivationFlow.ProductKey:
                        // Passes the shared details object to the base Activate, together with the
                        // pending failed key if there is one, otherwise the typed key.
                        await Activate(transitionContext, GetProductKey(), activationDetails).ConfigureAwait(false);
                        break;
                    default:
                        // InitialStep, reached when no key is entered and no button chose a path,
                        // flags the transition as aborted.
                        transitionContext.AbortTransition = true;
                        break;
                }

                transitionContext.SharedContext[activationDetailsKey] = activationDetails;
                await base.OnTransitedFrom(transitionContext).ConfigureAwait(false);
            }
        }
        private string GetProductKey()
        {
            // A pending failed key wins over the text box, which only shows a mask in that case.
            if (!string.IsNullOrWhiteSpace(_notificationState.FailedKey))
            {
                return _notificationState.FailedKey;
            }
            else
            {
                return ProductKey;
            }
        }

    }
}
