/*
 * Contract for handling activation at launch and for checking renewal.
 */
using System.Threading.Tasks;

using Lornetec.WebFrame;

namespace Lornetec.CompareTool.Activation;

public interface IActivationHandler
{
    Task HandleActivation(SessionLaunchSource launchSource);

    Task CheckIfRenew();
}
