namespace Lornetec.FrontendBundle.Settings
{
    /// <summary>
    /// Configuration passed to the Settings frontend bundle on mount.
    /// </summary>
    public class SettingsConfig
    {
        /// <summary>
        /// Whether to show the header section (title + subtitle).
        /// Default: true
        /// </summary>
        public bool ShowHeader { get; set; } = true;

        /// <summary>
        /// Header title text.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Header subtitle text.
        /// </summary>
        public string Subtitle { get; set; }

        /// <summary>
        /// Which navigation tab to show initially.
        /// </summary>
        public string InitialTab { get; set; }

        /// <summary>
        /// Locale for translations.
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// Public parameterless constructor used with property initializers; ShowHeader defaults to
        /// true and the strings to null.
        /// </summary>
        public SettingsConfig()
        {
        }
    }
}
