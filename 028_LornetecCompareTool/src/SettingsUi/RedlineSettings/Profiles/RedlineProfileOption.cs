/*
 * Describes one entry in a profile list, which is a real profile, a group header, or one of two
 * special entries, with derived flags that tell callers how to treat each kind.
 */
namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles
{
    public class RedlineProfileOption
    {
        public string Name { get; set; }
        public string LocalisedName { get; set; }
        public bool ReadOnly { get; set; }
        public bool Default { get; set; }

        /// <summary>
        /// A special option is something that's not a profile, e.g. "(Create New)" profile.
        /// </summary>
        public bool Special { get; set; }
        /// <summary>
        /// True only for entries that are neither special nor group headers, so this marks the
        /// actual profiles.
        /// </summary>
        public bool Normal => !Special && !IsGroupHeader;

        public string ParentName { get; set; }

        /// <summary>
        /// An empty ParentName counts as no group, the same as null.
        /// </summary>
        public bool BelongsToGroup => !string.IsNullOrEmpty(ParentName);

        public bool IsGroupHeader { get; set; }

        /// <summary>
        /// Group headers are the only entries reported as not enabled.
        /// </summary>
        public bool IsEnabled => !IsGroupHeader;

        /// <summary>
        /// Both checks compare Name with an exact, case-sensitive string match against the shared
        /// instances' names, not by reference.
        /// </summary>
        public bool IsCreateNewProfileOption => Name == "(create new profile)";
        public bool IsFactoryDefaultsOption => Name == "(lornetec defaults)";

        /// <summary>
        /// A single shared instance, so changing its settable properties changes it for every list
        /// that uses it.
        /// </summary>
        public static readonly RedlineProfileOption CreateNewProfile = new RedlineProfileOption
        {
            Name = "(create new profile)",
            ReadOnly = false,
            Default = false,
            Special = true
        };

        public static readonly RedlineProfileOption FactoryDefaults = new RedlineProfileOption
        {
            Name = "(lornetec defaults)",
            ReadOnly = false,
            Default = false,
            Special = true
        };
    }
}
