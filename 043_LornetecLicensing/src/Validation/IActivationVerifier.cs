using System;

namespace Lornetec.Licensing.Validation
{
    /// <summary>
    /// The checks a licence activation must pass: the system it is pinned to, the
    /// publisher signature, and its check and grace periods.
    /// </summary>
    internal interface IActivationVerifier
    {
        /// <summary>
        /// Each check stands alone; callers combine them into a LicenseStatus.
        /// </summary>
        bool VerifySystemId(string responseSystemId);
        bool VerifyActivationSignature(LicenseActivation activation);
        bool IsValidWithGracePeriod(LicenseActivation activation, DateTime utcNow);
        bool IsPastCheckPeriod(LicenseActivation activation, DateTime utcNow);
        bool IsExpired(LicenseActivation activation, DateTime utcNow);
    }
}
