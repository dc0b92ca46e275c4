/*
 * Runs the purchase page of the activation wizard. It picks a buy URL according to which trial, if
 * any, was already used, and lets the user copy or open it. The page also opens that URL
 * automatically two seconds after it is shown. Going back always redirects to the initial step,
 * and going forward tries to activate the key held in ProductKey.
 */
extern alias activation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WPFSafeCommand = Lornetec.WPF.SafeCommand;
using System.Threading.Tasks;
using Lornetec.CompareTool.MvvmWizard;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Activation;
using Lornetec.Utilities.NetFramework.Windows;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation;
using Lornetec.Licensing.Validation;

namespace Lornetec.CompareTool.Activation
{
    public class PurchaseStepViewModel : BaseActivationStep
    {
        private bool _isMaskFull;

        private readonly WPFSafeCommand _copyCmd;
        private readonly WPFSafeCommand _goCmd;
        private ActivationDetails _activationDetails;

        public PurchaseStepViewModel(ILicenseActivator licenseActivator, IOfflineLicenseValidator licenseValidator,
            IDispatcherWrapper dispatcherWrapper, IDialogService dialogService, ILicenseActivationSettings activationSettings)
            : base(licenseActivator, licenseValidator, dispatcherWrapper, dialogService, activationSettings)
        {
            _copyCmd = new WPFSafeCommand(Copy);
            _goCmd = new WPFSafeCommand(Go);
        }

        public WPFSafeCommand CopyCmd { get { return _copyCmd; } }
        public WPFSafeCommand GoCmd { get { return _goCmd; } }

        public string BuyWebAddress { 
            get {
                // The Pro trial takes priority over the standard one; with neither used, the
                // generic buy URL is returned.
                if (WasProTrialUsed)
                {
                    return HelpArticleProvider.Current[HelpArticleKey.ProLicenseBuyUrl];
                }
                else if (WasStandardTrialUsed)
                {
                    return HelpArticleProvider.Current[HelpArticleKey.StandardLicenseBuyUrl];
                }
                else { 
                    return HelpArticleProvider.Current[HelpArticleKey.LicenseBuyUrl];
                }
            }
        }

        public bool IsMaskFull {
            get { return _isMaskFull; }
            set { _isMaskFull = value;  OnPropertyChanged("IsMaskFull"); }
        }

        public ActivationDetails ActivationDetails { get => _activationDetails; private set => _activationDetails = value; }

        private void Copy()
        {
            // Reads BuyWebAddress at click time, so the URL reflects the current trial flags.
            Clipboard.SetText(BuyWebAddress);
        }

        private void Go()
        {
            ActivationHelper.OpenOrderWebpage(BuyWebAddress);
        }

        public override Task OnTransitedTo(TransitionContext transitionContext)
        {
            // An entry of another type leaves ActivationDetails null.
            ActivationDetails = transitionContext.SharedContext["ActivationDetails"] as ActivationDetails;

            // Clears any key left from an earlier visit.
            ProductKey = null;
            var task = base.OnTransitedTo(transitionContext);

            // Go runs on a thread-pool thread after two seconds, independent of the returned task
            // and of whether the user is still on this page.
            Task.Delay(2000).ContinueWith(a => Go(), TaskScheduler.Default);

            return task;
        }

        public override async Task OnTransitedFrom(TransitionContext transitionContext)
        {
            if (transitionContext.TransitToStep < transitionContext.TransitedFromStep)
            {
                // Backward moves are redirected to the step registered as InitialStep, whatever
                // index the wizard intended; First throws if no such step exists.
                var initialIndex = (from x in transitionContext.StepIndices
                                    where x.Value == ActivationFlow.InitialStep.ToString()
                                    select x.Key).First();
                transitionContext.TransitToStep = initialIndex;
                await base.OnTransitedFrom(transitionContext);
                return;
            }

            // When the base Activate returns true, the base transition handler is skipped;
            // otherwise it runs as for any other forward move.
            if (await Activate(transitionContext, ProductKey, null)) return;

            await base.OnTransitedFrom(transitionContext);
        }
    }
}
