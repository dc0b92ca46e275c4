/*
 * Declares the onboarding and activation dialogs; the extern alias lets the renewal result type
 * come from the assembly referenced under the alias activation.
 */
extern alias activation;
using System;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Activation;

/// <summary>
/// Shows the onboarding and activation dialogs.
/// </summary>
public interface IOnboardingDialogService
{
    void ShowActivationForm();

    bool? ShowActivationDialogForm();

    /// <summary>
    /// The checking dialog receives the pending renewal task, not its result.
    /// </summary>
    void ShowChecking(Task<activation::Lornetec.Licensing.Activation.Activator.LicenseRenewalResult> renewal);

    void ShowServerUnreachable(Action onLicensed, bool quitOnClose);

    void CloseActivateForm();
}
