/*
 * Holds one shared settings override policy that marks the Compare ActivatedProductKey entry as
 * ignored and forces the Compare SendStatistics entry off.
 */
namespace Lornetec.CompareTool.Configuration
{
    using global::Lornetec.Settings;

    /// <summary>Desktop-local override policy.</summary>
    internal static class DesktopOverridePolicy
    {
        public static readonly SettingsOverridePolicy Instance = new SettingsOverridePolicy
        {
            Ignored = new[] { ("Compare", "ActivatedProductKey") },
            ForceOff = new[] { ("Compare", "SendStatistics") },
        };
    }
}
