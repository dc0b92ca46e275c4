using Lornetec.Licensing.Activation.Server;
using Lornetec.Licensing.Activation.ProductKeys;
using System.Threading.Tasks;

namespace Lornetec.Licensing.Activation.Activator;

/// <summary>
/// Host-facing activation surface. Host drives the UI; host implements parts of <see cref="ILicenseActivationSettings"/>; we do the trials and key handling.
/// Hosts get a singleton instance of the class via IoC container. </summary>
public interface ILicenseActivator
{
    /// <summary>
    /// Activate the given product key on this host and return the server's response.
    /// </summary>
    /// <param name="keyOrigin">Which source the host fetched the key from. Defaulted to <see cref="ProductKeyOrigin.Manual"/>; only relevant to hosts 
    /// that consume PRODUCT_VALIDATION policy output.</param>
    Task<ActivationResponse> Activate(string licenseKey, ProductKeyOrigin keyOrigin = ProductKeyOrigin.Manual);
    /// <summary>Remove the activated product key from this host.</summary>
    Task Deactivate();
    /// <summary>
    /// Validate the local license and authorize this host to use it. Hosts call on a daily timer, host startup,
    /// and manual refresh; purchase, refund etc. <see cref="LicenseRenewalTrigger"/> distinguishes these cases.
    /// </summary>
    Task<LicenseRenewalResult> RenewIfDue(LicenseRenewalTrigger trigger);
}
