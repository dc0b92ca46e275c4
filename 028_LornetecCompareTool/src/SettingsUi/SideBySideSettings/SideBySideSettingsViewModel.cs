/*
 * Backs the side-by-side settings page by exposing configuration values as bindable properties.
 * Each dropdown has a list of localized options and a Selected property. Its getter maps the
 * stored configuration value to an option, and its setter maps the choice back and writes it only
 * when it differs. Option lists are built at construction and rebuilt when the language preference
 * changes, followed by a refresh of every binding. The view model subscribes to a static
 * CultureManager event, so Dispose must be called to unsubscribe.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Viewer;
using Lornetec.Culture;
using Lornetec.Culture.il8n;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF;
using Settings = Lornetec.Culture.Settings;
using ConfigurationSettings = Lornetec.CompareTool.Configuration.Settings;

namespace Lornetec.CompareTool.SettingsUi.SideBySideSettings;

public class SideBySideSettingsViewModel : ObservableRecipient, IDisposable
{
    /// <summary>
    /// The static event keeps a reference to this instance until Dispose removes the handler.
    /// Without Dispose the view model stays alive for as long as the event source does.
    /// </summary>
    public SideBySideSettingsViewModel()
    {
        InitializeOptions();
        CultureManager.LanguagePreferenceSavedForNextStartup += OnCultureChanged;
    }

    public enum ChangesThemeOption
    {
        Legacy,
        Default
    }

    public enum FontSizeChangeThresholdOption
    {
        Sensitive,
        Somewhat,
        Significant
    }

    /// <summary>
    /// Rebuilds the option lists so their labels use the newly chosen language. An empty property
    /// name tells WPF that every property changed, which refreshes the replaced lists and all label
    /// strings in one notification.
    /// </summary>
    private void OnCultureChanged(object? sender, CultureManager.LanguagePreferenceSavedForNextStartupEventArgs e)
    {
        InitializeOptions();
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Each call replaces the four lists with new instances. The private setters raise no change
    /// notification themselves, so callers after construction must follow this with a
    /// property-changed event, as OnCultureChanged does.
    /// </summary>
    private void InitializeOptions()
    {
        ChangesThemeOptions = CreateChangesThemeOptions();
        ChangesTypeOptions = CreateChangesTypeOptions();
        ViewModes = CreateViewModeOptions();
        FontSizeChangeThresholdOptions = CreateFontSizeThresholdOptions();
    }

    /// <summary>
    /// Detaches the culture handler added in the constructor; calling this more than once is
    /// harmless because removing an absent handler does nothing.
    /// </summary>
    public void Dispose()
    {
        CultureManager.LanguagePreferenceSavedForNextStartup -= OnCultureChanged;
        GC.SuppressFinalize(this);
    }

    #region HeaderFooter

    /// <summary>
    /// The checkbox is editable only when the configuration entry is not read-only.
    /// </summary>
    public bool IsCheckBoxHeaderFooterEnabled => !FeatureConfigurationRegistry.HeaderFooterEnabled.IsReadOnly;

    /// <summary>
    /// Writes straight through to the feature configuration entry and raises the change even when
    /// the value is unchanged.
    /// </summary>
    public bool HeaderFooterEnabled
    {
        get => FeatureConfigurationRegistry.HeaderFooterEnabled.Value;
        set
        {
            FeatureConfigurationRegistry.HeaderFooterEnabled.Value = value;
            OnPropertyChanged(nameof(HeaderFooterEnabled));
        }
    }

    /// <summary>
    /// Null when the checkbox is editable, so no tooltip appears. When the entry is read-only, the
    /// label explains why it cannot be changed.
    /// </summary>
    public string? HeaderFooterEnabledLabelToolTip =>
        IsCheckBoxHeaderFooterEnabled ? null : Lornetec.Culture.Settings.SideBySide_GroupPolicyReadOnlySettingsMessage;

    public string? HeaderFooterEnabledSymbolToolTip => Lornetec.Culture.Settings.SideBySide_HeaderFooterEnabledToolTip_Settings;

    public string HeaderFooterEnabledLabel => Lornetec.Culture.Settings.SideBySide_HeaderFooterEnabledLabel_Settings;

    #endregion

    #region DetectMoves

    public bool DetectMoves
    {
        get => FeatureConfigurationRegistry.SbsDetectMovesEnabled.Value;
        set
        {
            FeatureConfigurationRegistry.SbsDetectMovesEnabled.Value = value;
            OnPropertyChanged(nameof(DetectMoves));
        }
    }

    /// <summary>
    /// Reflects whether the entry can be edited, not the current DetectMoves value.
    /// </summary>
    public bool DetectMovesEnabled => !FeatureConfigurationRegistry.SbsDetectMovesEnabled.IsReadOnly;

    #endregion

    #region Font Size Threshold

    public string FontSizeChangeThresholdContent => Lornetec.Culture.Settings.SideBySide_FontSizeChangeThresholdContent_Settings;

    public DropDownOptions<FontSizeChangeThresholdOption> FontSizeChangeThresholdOptions
    {
        get;
        private set;
    }

    private DropDownOptions<FontSizeChangeThresholdOption> CreateFontSizeThresholdOptions() =>
        new()
        {
            (FontSizeChangeThresholdOption.Sensitive, Lornetec.Culture.Settings.SideBySide_FontSizeThreshold_Sensitive),
            (FontSizeChangeThresholdOption.Somewhat, Lornetec.Culture.Settings.SideBySide_FontSizeThreshold_Somewhat),
            (FontSizeChangeThresholdOption.Significant, Lornetec.Culture.Settings.SideBySide_FontSizeThreshold_Significant)
        };

    /// <summary>
    /// Reads go through ConvertStringToFontSizeChangeThresholdOption, and writes store a canonical
    /// string. A stored "1.2" shows as Somewhat. Choosing Somewhat then writes "1", because "1"
    /// differs from "1.2".
    /// </summary>
    public DropDownOption<FontSizeChangeThresholdOption> SelectedFontSizeChangeThresholdOption
    {
        get
        {
            var option = ConvertStringToFontSizeChangeThresholdOption(ConfigurationSettings.FontSizeChangeThreshold.Value);
            return FontSizeChangeThresholdOptions.GetOption(option);
        }
        set
        {
            var str = ConvertFontSizeChangeThresholdOptionToString(value.Value);
            if (str == ConfigurationSettings.FontSizeChangeThreshold.Value) return;
            ConfigurationSettings.FontSizeChangeThreshold.Value = str;
            OnPropertyChanged(nameof(SelectedFontSizeChangeThresholdOption));
        }
    }

    /// <summary>
    /// A failed parse leaves val at 0, so empty or invalid text means Sensitive. Values at or below
    /// 0, and NaN (which fails both comparisons), also give Sensitive. Values in (0, 1.5] give
    /// Somewhat, and anything above 1.5 gives Significant, so "2" maps to Significant.
    /// </summary>
    private static FontSizeChangeThresholdOption
        ConvertStringToFontSizeChangeThresholdOption(string str)
    {
        float.TryParse(str, out var val);

        if (val is > 0 and <= 1.5F) return FontSizeChangeThresholdOption.Somewhat;
        if (val > 1.5F) return FontSizeChangeThresholdOption.Significant;

        return FontSizeChangeThresholdOption.Sensitive;
    }

    /// <summary>
    /// Each string written lands back in the range that yields the same option: "1" falls in (0,
    /// 1.5] and "2" is above 1.5. The round trip is therefore stable.
    /// </summary>
    private static string ConvertFontSizeChangeThresholdOptionToString(FontSizeChangeThresholdOption option) =>
        option switch
        {
            FontSizeChangeThresholdOption.Sensitive => "0",
            FontSizeChangeThresholdOption.Somewhat => "1".ToString(),
            FontSizeChangeThresholdOption.Significant => "2".ToString(),
            _ => "0"
        };

    #endregion

    #region ViewMode

    public DropDownOptions<ViewerViewMode> ViewModes
    {
        get;
        private set;
    }

    private DropDownOptions<ViewerViewMode> CreateViewModeOptions() =>
        new()
        {
            (ViewerViewMode.SideBySide, Lornetec.Culture.Settings.SideBySide_ViewMode_SideBySide),
            (ViewerViewMode.SingleDocument, Lornetec.Culture.Settings.SideBySide_ViewMode_SingleDocument)
        };

    /// <summary>
    /// Changing the view mode also notifies ViewerChangesTypeSelectionEnabled, which is derived
    /// from it. Without that notification, the changes-type dropdown would not enable or disable
    /// when the mode switches.
    /// </summary>
    public DropDownOption<ViewerViewMode> SelectedViewMode
    {
        get => ViewModes.GetOption(ConfigurationSettings.DefaultViewerViewMode.Value);
        set
        {
            if (ConfigurationSettings.DefaultViewerViewMode.Value == value.Value)
                return;

            ConfigurationSettings.DefaultViewerViewMode.Value = value.Value;
            OnPropertyChanged(nameof(SelectedViewMode));
            OnPropertyChanged(nameof(ViewerChangesTypeSelectionEnabled));
        }
    }

    public string ViewModeContent => Lornetec.Culture.Settings.SideBySide_ViewModeContent_Settings;
    public string ViewModeTooltip => Lornetec.Culture.Settings.SideBySide_ViewModeTooltip_Settings;

    #endregion

    #region ChangesType

    public DropDownOptions<ViewerChangesType> ChangesTypeOptions
    {
        get;
        private set;
    }

    private DropDownOptions<ViewerChangesType> CreateChangesTypeOptions() =>
        new()
        {
            (ViewerChangesType.Change, Lornetec.Culture.Settings.SideBySide_ChangesType_Change),
            (ViewerChangesType.Both, Lornetec.Culture.Settings.SideBySide_ChangesType_Both)
        };

    public DropDownOption<ViewerChangesType> SelectedChangesTypeOption
    {
        get => ChangesTypeOptions.GetOption(ConfigurationSettings.DefaultViewerChangesType.Value);
        set
        {
            if (ConfigurationSettings.DefaultViewerChangesType.Value == value.Value) return;
            ConfigurationSettings.DefaultViewerChangesType.Value = value.Value;
            OnPropertyChanged(nameof(SelectedChangesTypeOption));
        }
    }

    public string ChangesTypeContent => Lornetec.Culture.Settings.SideBySide_ChangesTypeContent_Settings;
    public string ChangesTypeTooltip => Lornetec.Culture.Settings.SideBySide_ChangesTypeTooltip_Settings;
    /// <summary>
    /// The changes type only applies in side-by-side mode. In single-document mode this is false,
    /// and the dropdown is disabled.
    /// </summary>
    public bool ViewerChangesTypeSelectionEnabled => SelectedViewMode.Value == ViewerViewMode.SideBySide;

    #endregion

    #region Changes Theme

    public DropDownOptions<ChangesThemeOption> ChangesThemeOptions
    {
        get;
        private set;
    }

    private DropDownOptions<ChangesThemeOption> CreateChangesThemeOptions() =>
        new()
        {
            (ChangesThemeOption.Legacy, Lornetec.Culture.Settings.SideBySide_ChangesTheme_Legacy),
            (ChangesThemeOption.Default, Lornetec.Culture.Settings.SideBySide_ChangesTheme_Default)
        };

    /// <summary>
    /// The stored theme id is mapped in both directions: "Green" is Legacy, and any other id is
    /// Default. A stored id such as "Red" shows as Default. Selecting Default then writes "Blue",
    /// because that differs from the stored value.
    /// </summary>
    public DropDownOption<ChangesThemeOption> SelectedChangesThemeOption
    {
        get => ChangesThemeOptions.GetOption(ConvertColorThemeStringValueToChangesThemeOption(ConfigurationSettings.ChangesTheme.Value));
        set
        {
            var str = ConvertChangesThemeOptionToColorThemeStringValue(value.Value);
            if (str == ConfigurationSettings.ChangesTheme.Value || str.IsNullOrEmpty()) return;
            ConfigurationSettings.ChangesTheme.Value = str;
            OnPropertyChanged(nameof(SelectedChangesThemeOption));
        }
    }

    public string ChangesThemeTooltip => Lornetec.Culture.Settings.SideBySide_ChangesTheme_Tooltip;

    /// <summary>
    /// The match is exact and case-sensitive, so "green" or an empty id shows as Default.
    /// </summary>
    private static ChangesThemeOption ConvertColorThemeStringValueToChangesThemeOption(string themeId) =>
        themeId switch
        {
            "Green" => ChangesThemeOption.Legacy,
            _ => ChangesThemeOption.Default
        };

    /// <summary>
    /// Default and any unlisted option are stored as "Blue".
    /// </summary>
    private static string ConvertChangesThemeOptionToColorThemeStringValue(ChangesThemeOption changesThemeOption) =>
        changesThemeOption switch
        {
            ChangesThemeOption.Legacy => "Green",
            _ => "Blue"
        };

    #endregion
}
