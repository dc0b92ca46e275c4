/*
 * Declares the checks ActivationService implements: full validation, system id and signature
 * checks, and grace-period tests at a given UTC time.
 */
using System;

namespace Lornetec.Licensing.v2
{
    public interface IActivationService
    {
        bool ValidateActivation(Activation activation);

        bool VerifySystemId(string responseSystemId);

        bool VerifyActivationSignature(Activation activation);

        bool IsValidWithGracePeriod(Activation activation, DateTime utcNow);

        bool IsAfterGracePeriod(Activation activation, DateTime utcNow);
    }
}
