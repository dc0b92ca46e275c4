/*
 * Per-product trial setting storage; Validator stores a reversed trial expiry through it.
 */
namespace Lornetec.CompareTool.Licensing
{
    public interface IDesktopSettingsWrapper
    {
        string GetTrialSettingForProductId(string productId);
        void SetTrialSettingForProductId(string productId, string value);
    }
}
