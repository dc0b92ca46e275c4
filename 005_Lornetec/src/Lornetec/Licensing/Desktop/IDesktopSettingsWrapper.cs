/*
 * Declares storage for per-product trial setting strings and the last license validation time,
 * plus reporting which activation policy was used.
 */
using System;

namespace Lornetec.Licensing.Desktop
{
    public interface IDesktopSettingsWrapper
    {
        string GetTrialSettingForProductId(string productId);
        void SetTrialSettingForProductId(string productId, string value);
        void ActivationPolicyUsed(PolicyType policy);
        DateTime? GetLastLicenseValidation();
        void SetLastLicenseValidation(DateTime utcNow);
    }
}
