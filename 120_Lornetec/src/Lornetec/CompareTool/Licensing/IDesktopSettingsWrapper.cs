/*
 * Licensing hooks into desktop settings: reading and writing a per-product trial value, and
 * recording which activation policy was used.
 */
namespace Lornetec.CompareTool.Licensing;

public interface IDesktopSettingsWrapper
{
    string GetTrialSettingForProductId(string productId);
    void SetTrialSettingForProductId(string productId, string value);
    void ActivationPolicyUsed(PolicyType policy);
}
