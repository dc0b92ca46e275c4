/*
 * Declares asynchronous background license recovery and a renewal check that can run silently.
 */
using System.Threading.Tasks;

namespace Lornetec.Licensing.Desktop
{
    public interface ILicenseRecoveryHandler
    {
        Task TryBackgroundRecovery();
        Task CheckIfRenew(bool silent);
    }
}
