using Lornetec.Settings;

namespace Lornetec.HttpListener.CompareTool.Config
{
    /// <summary>
    /// Office add-in button visibility flags; both buttons show unless a flag is set.
    /// </summary>
    public class OfficeAddinConfigurationRegistry
    {
        private static readonly SettingsNamespace Ns = new("OfficeAddin");

        public static readonly BooleanSetting HideCompareOpenButton = Ns.Bool(
            key: nameof(HideCompareOpenButton),
            defaultValue: false,
            tierScope: TierScope.Standard
        );

        public static readonly BooleanSetting HideCreateNewEmailButton = Ns.Bool(
            key: nameof(HideCreateNewEmailButton),
            defaultValue: false,
            tierScope: TierScope.Standard
        );
    }
}
