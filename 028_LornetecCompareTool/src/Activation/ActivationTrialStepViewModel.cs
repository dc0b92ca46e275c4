/*
 * View model for the trial step of the activation wizard. It offers the trial web page address to
 * copy or open in a browser. When the wizard moves forward, it activates the entered product key
 * through the shared logic in BaseActivationStep. Entering the step loads ActivationDetails from
 * the wizard's shared context and clears any earlier key.
 */
extern alias activation;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.MvvmWizard.Classes;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.WPF;

namespace Lornetec.CompareTool.Activation;

[ObfuscationAttribute(Feature = "renaming", Exclude = true)]
public class ActivationTrialStepViewModel : BaseActivationStep
{
    /// <summary>
    /// The address is looked up from the help article provider on every read, so Copy and Go always
    /// use its current value.
    /// </summary>
    public static string TrialWebAddress
        => HelpArticleProvider.Current[HelpArticleKey.StandardLicenseTrialUrl];

    private bool isMaskFull;

    public bool IsMaskFull
    {
        get => isMaskFull;
        set
        {
            isMaskFull = value;
            OnPropertyChanged(nameof(IsMaskFull));
        }
    }

    private readonly SafeCommand copyCmd;

    public SafeCommand CopyCmd => copyCmd;

    private readonly SafeCommand goCmd;

    public SafeCommand GoCmd => goCmd;

    public ActivationTrialStepViewModel(
        ILicenseActivator licenseActivator,
        IOfflineLicenseValidator licenseValidator,
        IDispatcherWrapper dispatcherWrapper,
        IDialogService dialogService,
        ILicenseActivationSettings activationSettings
    ) : base(licenseActivator, licenseValidator, dispatcherWrapper, dialogService, activationSettings)
    {
        copyCmd = new SafeCommand(Copy);
        goCmd = new SafeCommand(Go);
    }

    public ActivationDetails ActivationDetails { get; private set; }

    private void Copy()
    {
        Clipboard.SetText(TrialWebAddress);
    }

    private void Go()
    {
        ActivationHelper.OpenOrderWebpage(TrialWebAddress);
    }

    public override Task OnTransitedTo(TransitionContext transitionContext)
    {
        // The as-cast gives null if the stored value is not an ActivationDetails, and clearing
        // ProductKey means a key has to be entered each time the step is shown.
        ActivationDetails = transitionContext.SharedContext["ActivationDetails"] as ActivationDetails;
        ProductKey = null;

        return base.OnTransitedTo(transitionContext);
    }

    public override async Task OnTransitedFrom(TransitionContext transitionContext)
    {
        // Backward moves skip both activation and the base handler.
        if (transitionContext.TransitToStep >= transitionContext.TransitedFromStep)
        {
            // Moving forward -> activate
            if (await Activate(transitionContext, ProductKey))
            {
                // A true result means Activate rejected the key or found a run already in
                // progress, and it has already called the base handler, so the call below is
                // skipped.
                return;
            }

            await base.OnTransitedFrom(transitionContext).ConfigureAwait(false);
        }
    }
}
