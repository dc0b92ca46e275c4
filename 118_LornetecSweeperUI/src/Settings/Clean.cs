using Lornetec.Settings;

namespace Lornetec.Sweeper.UI.Settings
{
    /// <summary>
    /// The Clean product's settings tree: the root "Clean" and its "Clean\Activation" and
    /// "Clean\Reporting" sub-paths, one nested class per sub-path, so each key can be named with
    /// nameof (see <see cref="CleanOverridePolicy"/>).
    /// </summary>
    internal static class Clean
    {
        private static readonly SettingsNamespace Registry = new("Clean");

        /// <summary>The product key an administrator deploys by policy under the product root.</summary>
        public static readonly StringSetting ProductKey =
            Registry.LoadString("ProductKey", "", TierScope.AdminManaged);

        /// <summary>"Clean\Activation": the keys of the activation the person went through.</summary>
        internal static class Activation
        {
            private static readonly SettingsNamespace Registry = new("Clean\\Activation");

            /// <summary>The key that was last activated; empty when none was.</summary>
            public static readonly StringSetting ActivatedProductKey =
                Registry.LoadString("ActivatedProductKey", "");

            /// <summary>The key the person entered for activation; empty when none was.</summary>
            public static readonly StringSetting ProductKey =
                Registry.LoadString("ProductKey", "");
        }

        /// <summary>"Clean\Reporting": both switches default to on and are scoped to the product tier.</summary>
        internal static class Reporting
        {
            private static readonly SettingsNamespace Registry = new("Clean\\Reporting");

            public static readonly BooleanSetting SendStatistics =
                Registry.Bool("SendStatistics", defaultValue: true, tierScope: TierScope.Standard);

            public static readonly BooleanSetting SendErrorReports =
                Registry.Bool("SendErrorReports", defaultValue: true, tierScope: TierScope.Standard);
        }
    }
}
