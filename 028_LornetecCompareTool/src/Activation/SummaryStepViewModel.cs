/*
 * Final wizard step that shows the activation result. On entry it reads ActivationDetails from the
 * shared context, then formats the licensee, product, license type and remaining time for display.
 */
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF;

namespace Lornetec.CompareTool.Activation;

[ObfuscationAttribute(Feature = "renaming", Exclude = true)]
public class SummaryStepViewModel : StepViewModelBase
{
    /// <summary>
    /// A new command is built on every read, and Next passes null to the wizard's next-step
    /// command.
    /// </summary>
    public SafeCommand NextCmd => new(Next);

    private void Next()
    {
        TransitionController.NextStepCommand.Execute(null);
    }

    public string LicensedTo => ActivationDetails.ProductFor;
    /// <summary>
    /// Only one product ID maps to the longer display name; any other value shows the default name.
    /// </summary>
    public string Product => ActivationDetails.ProductName == "lornetec-legal" ? "Lornetec Legal" : "Lornetec";

    public string LicensedType => ActivationDetails.IsTrial ? "Trial" : "Full license";

    /// <summary>
    /// A trial with 1 day left shows "1 day remaining", a full license with 30 days shows "30 days
    /// until renewal", and a null day count shows "Perpetual license".
    /// </summary>
    public string ExpiresAt =>
        ActivationDetails?.LicenseRemaining is not null
            ? ActivationDetails.IsTrial
                ? $"{ActivationDetails.LicenseRemaining} day{(ActivationDetails.LicenseRemaining == 1 ? "" : "s")} remaining"
                : $"{ActivationDetails.LicenseRemaining} day{(ActivationDetails.LicenseRemaining == 1 ? "" : "s")} until renewal"
            : "Perpetual license";

    public ActivationDetails ActivationDetails { get; private set; }

    public override Task OnTransitedTo(TransitionContext transitionContext)
    {
        // The details are asserted non-null here, because every display property above reads them.
        ActivationDetails = (transitionContext.SharedContext["ActivationDetails"] as ActivationDetails).AssertNotNull();

        return base.OnTransitedTo(transitionContext);
    }
}
