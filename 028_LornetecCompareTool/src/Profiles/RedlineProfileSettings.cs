/*
 * A mutable record that holds one comparison profile: which document parts to compare, how to
 * detect and mark up changes, and metadata for profiles imported from a team. CopyAsUserProfile
 * turns any profile into an editable personal one. UpdateEnforcedProfileValues uses reflection to
 * pull enforced values from a parent profile. ToRedlineProfile converts the settings into the
 * RedlineProfile used by the compare runner. Some outputs of that conversion come from global
 * configuration registries rather than from this profile, so stored values for those properties do
 * not affect the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Docx.Common.Settings;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.Profiles;

public record RedlineProfileSettings
{
    public const string DefaultProfileName = "Basic";

    public string Name { get; set; } = DefaultProfileName;
    public DateTime? Created { get; set; }
    public DateTime? Updated { get; set; }

    #region WHAT
    
    public bool CompareBulletsAndNumberings { get; set; } = true;
    public bool CompareTables { get; set; } = true;
    public bool CompareImages { get; set; } = true;
    public bool CompareTextBoxes { get; set; } = true;
    public bool CompareHeaders { get; set; } = true;
    public bool CompareFooters { get; set; } = true;
    public bool CompareCoverPage { get; set; } = true;
    public bool CompareHiddenText { get; set; }
    public bool CompareTablesOfContents { get; set; } = true;
    public bool CompareWatermarks { get; set; } = true;
    public bool CompareMathEquations { get; set; } = true;
    public bool CompareFootnotesAndEndnotes { get; set; } = true;
    /// <summary>
    /// The default is read from the registry each time an instance is constructed, so new profiles
    /// follow the current feature flag rather than a fixed value.
    /// </summary>
    public bool CompareFootnoteNumbering { get; set; } =
        FeatureConfigurationRegistry.CompareFootnoteNumberingEnabled.Value;
    public bool StyleChangesEnabled { get; set; } = true;
    /// <summary>
    /// The flag combination turns on text styling and font-change detection by default; other style
    /// categories stay off until added with a bitwise OR.
    /// </summary>
    public StyleChangeConfig StyleChangeConfig { get; set; } =
        StyleChangeConfig.TextStyling | StyleChangeConfig.FontChanges;
    public RedlineCommentOption CommentOption { get; set; }
    public bool PreserveAcceptedComments { get; set; }

    #endregion
    #region HOW
    
    /// <summary>
    /// This is serialized under the JSON key SmallChangesLevel, so stored profiles must use that
    /// key for this value to load.
    /// </summary>
    [JsonProperty("SmallChangesLevel")] public ComparisonResolution ComparisonResolution { get; set; }
    public CaseSensitivity CaseSensitivity { get; set; }
    public RedlineDefaultAuthorOptions DefaultAuthorOption { get; set; } = RedlineDefaultAuthorOptions.LastModified;
    public string? DefaultAuthorCustomOptionValue { get; set; } = "Lornetec";
    public bool DefaultAuthorLauncherDropdownVisible { get; set; }
    public RedlineTrackChangesBehaviour DefaultTrackChangesBehaviour { get; set; }
    /// <summary>
    /// Deserialized data can set this to null, which is why ToRedlineProfile falls back to
    /// RedlineSettings.Default.
    /// </summary>
    public RedlineSettings RedlineMarkupScheme { get; set; } = RedlineSettings.Default;
    public PowerPointRedlineSettings PowerPointRedlineSettings { get; set; } = new PowerPointRedlineSettings();
    public ExcelRedlineSettings ExcelRedlineSettings { get; set; } = new ExcelRedlineSettings();
    public bool MovesEnabled { get; set; } = true;
    public bool DetectMovesIntoLargerEdits { get; set; } = true;
    public bool FlattenDynamicContent { get; set; }
    public bool IgnoreChangesToQuotationMarks { get; set; } = true;
    public bool IgnoreWhitespaceChanges { get; set; }
    public bool IgnoreRunnersInChangedPagesOnly { get; set; } = true;
    public bool DeduplicateHeaderFooterChanges { get; set; } = true;
    public bool ShowChangesReport { get; set; }
    public bool ThreePaneShowComments { get; set; }
    public SummaryPagePosition DefaultSummaryPagePosition { get; set; }
    public ViewerViewMode DefaultViewMode { get; set; }
    /// <summary>
    /// ToRedlineProfile does not read this; the output filename pattern comes from the global
    /// registry instead.
    /// </summary>
    public string? FilenameOutputFormat { get; set; }

    [Obsolete("Lifted to FeatureConfigurationRegistry.StripPdfLineNumbersGlobal. Read/write the global FCR entry instead.")]
    public bool StripPdfLineNumbers { get; set; } = true;

    #endregion

    /// <summary>
    /// Each access builds a fresh instance, so callers can change the result without affecting
    /// other users of the defaults.
    /// </summary>
    public static RedlineProfileSettings Default => new();

    /// <summary>
    /// When set, this RedlineProfileSettings object was imported from a team/org
    /// and the value stores the name of that team/org.
    /// </summary>
    public string? TeamName { get; init; }

    /// <summary>
    /// When true, the profile is completely locked and cannot be edited by either
    /// the user or an administrator.
    /// </summary>
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Contains the names of settings that should be enforced when the profile is
    /// imported for a team or organisation. If empty, all settings are imported
    /// as editable values.
    /// </summary>
    public HashSet<string> Enforced { get; set; } = new HashSet<string>();

    public RedlineProfileSettings CopyAsUserProfile(string name)
    {
        // A with-expression copies member references as they are. Enforced gets a new empty set so
        // the copy neither shares nor inherits enforcement. RedlineMarkupScheme and the PowerPoint
        // and Excel settings objects remain shared with the source profile.
        return this with
        {
            Name = name,
            ReadOnly = false,
            TeamName = null,
            Enforced = new HashSet<string>()
        };
    }

    /// <summary>
    /// ReadOnly overrides the set and reports every name as enforced, even names that match no
    /// property. For example, with ReadOnly false and Enforced holding "CompareTables", only
    /// "CompareTables" returns true. Lookup uses the set's default comparer, which is
    /// case-sensitive.
    /// </summary>
    public bool IsPropertyEnforced(string propertyName) => ReadOnly || Enforced.Contains(propertyName);

    /// <summary>
    /// Apply the values of the enforced settings from the other RedlineProfileSettings object
    /// </summary>
    public void UpdateEnforcedProfileValues(RedlineProfileSettings parentProfile)
    {
        // Each name is resolved against this type's public instance properties, with exact case.
        // Names that match nothing are skipped silently. Values of reference type are assigned by
        // reference, not cloned.
        foreach (string propName in parentProfile.Enforced)
        {
            var propertyInfo = GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
            if (propertyInfo != null)
            {
                var newValue = propertyInfo.GetValue(parentProfile);
                propertyInfo.SetValue(this, newValue);
                // Recording the name here makes IsPropertyEnforced report it after the merge.
                // Adding a name that is already present has no effect.
                Enforced.Add(propName);
            }
        }
    }

    public RedlineProfile ToRedlineProfile()
    {
        // DefaultSummaryPagePosition, DefaultViewMode, FilenameOutputFormat and
        // ThreePaneShowComments come from global registries, not from this profile. TeamName,
        // Enforced, Created, Updated, DefaultAuthorLauncherDropdownVisible and StripPdfLineNumbers
        // are not carried over.
        return new RedlineProfile
        {
            Name = Name,
            ReadOnly = ReadOnly,
            ComparisonResolution = ComparisonResolution,
            CaseSensitivity = CaseSensitivity,
            CompareBulletsAndNumberings = CompareBulletsAndNumberings,
            CompareTables = CompareTables,
            CompareImages = CompareImages,
            CompareTextBoxes = CompareTextBoxes,
            CompareHeaders =  CompareHeaders,
            CompareFooters =  CompareFooters,
            CompareCoverPage =  CompareCoverPage,
            CompareHiddenText =  CompareHiddenText,
            CompareTablesOfContents =  CompareTablesOfContents,
            CompareWatermarks =  CompareWatermarks,
            CompareMathEquations =  CompareMathEquations,
            CompareFootnotesAndEndnotes =  CompareFootnotesAndEndnotes,
            CompareFootnoteNumbering = CompareFootnoteNumbering,
            StyleChangesEnabled =  StyleChangesEnabled,
            StyleChangeConfig = StyleChangeConfig,
            CommentOption = CommentOption,
            PreserveAcceptedComments = PreserveAcceptedComments,
            DefaultAuthorOption = DefaultAuthorOption,
            DefaultAuthorCustomOptionValue = DefaultAuthorCustomOptionValue,
            DefaultSummaryPagePosition = FeatureConfigurationRegistry.SummaryPagePosition.Value,
            DefaultViewMode = Configuration.Settings.DefaultViewerViewMode.Value,
            DefaultTrackChangesBehaviour = DefaultTrackChangesBehaviour,
            MovesEnabled = MovesEnabled,
            DetectMovesIntoLargerEdits = DetectMovesIntoLargerEdits,
            FlattenDynamicContent = FlattenDynamicContent,

            IgnoreChangesToQuotationMarks = IgnoreChangesToQuotationMarks,
            IgnoreWhitespaceChanges = IgnoreWhitespaceChanges,

            IgnoreRunnersInChangedPagesOnly = IgnoreRunnersInChangedPagesOnly,
            DeduplicateHeaderFooterChanges = DeduplicateHeaderFooterChanges,
            ShowChangesReport = ShowChangesReport,
            RedlineMarkupScheme = RedlineMarkupScheme ?? RedlineSettings.Default,
            FilenameOutputFormat = FrontendConfigurationRegistry.OutputFilenamePatternGlobal.Value,
            PowerPointRedlineSettings = PowerPointRedlineSettings,
            ExcelRedlineSettings = ExcelRedlineSettings,

            // App Settings
            ThreePaneShowComments = FrontendConfigurationRegistry.ThreePaneShowCommentsGlobal.Value
        };
    }
}
