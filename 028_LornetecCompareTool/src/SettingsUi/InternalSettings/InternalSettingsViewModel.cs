/*
 * Backs the internal settings page. Each toggle reads and writes a FeatureConfigurationRegistry
 * entry and raises its own change notification. The project-extension and logs-button toggles also
 * call SettingsState.TriggerSettingsChanged. The theme picker maps between the stored theme string
 * and a two-value enum, and applies a new theme through ThemeHelper before saving it. One command
 * lets the user pick a JSON file, which is copied to a temporary file and passed to
 * SettingsSerializer; another opens the channel switch modal.
 */
using System.IO;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.ChannelSwitchSettings;
using Lornetec.CompareTool.SettingsUi.PreviewSettings;
using Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;
using Lornetec.Culture;
using Lornetec.Dms.Local;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WPF;
using log4net;
using CommonDialog = System.Windows.Forms.CommonDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using FileDialog = System.Windows.Forms.FileDialog;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using UserControl = System.Windows.Controls.UserControl;

namespace Lornetec.CompareTool.SettingsUi.InternalSettings;

public class InternalSettingsViewModel : ObservableRecipient, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly SettingsSerializer settingsSerializer;
    private readonly ChannelSwitchModalService channelSwitchModalService;
    private readonly SettingsState settingsState;

    public InternalSettingsViewModel(
        SettingsState settingsState,
        SettingsSerializer settingsSerializer,
        ChannelSwitchModalService channelSwitchModalService)
    {
        this.settingsState = settingsState;
        this.settingsSerializer = settingsSerializer;
        this.channelSwitchModalService = channelSwitchModalService;

        // SelectedThemeOption's getter looks up its entry in ThemeOptions, so the list is built
        // here in the constructor, before anything can read the selection.
        InitializeThemeOptions();
    }

    /// <summary>
    /// The view model holds no resources of its own; disposal only suppresses finalization.
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Each read of this property returns a new RelayCommand wrapping LoadSettingsFile.
    /// </summary>
    public RelayCommand LoadSettingsFileCmd => new(LoadSettingsFile);

    #region Backing properties

    public bool UseLocalBundleServerEnabled
    {
        get => FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value;
        set
        {
            FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value = value;
            OnPropertyChanged(nameof(this.UseLocalBundleServerEnabled));
        }
    }

    public bool SuppressCellRevisionMarkersEnabled
    {
        get => FeatureConfigurationRegistry.SuppressCellRevisionMarkersEnabled.Value;
        set
        {
            FeatureConfigurationRegistry.SuppressCellRevisionMarkersEnabled.Value = value;
            OnPropertyChanged(nameof(this.SuppressCellRevisionMarkersEnabled));
        }
    }

    /// <summary>
    /// True only when the registry entry is not read-only; this property never raises its own
    /// change notification.
    /// </summary>
    public bool IsSuppressCellRevisionMarkersEnabled => !FeatureConfigurationRegistry.SuppressCellRevisionMarkersEnabled.IsReadOnly;

    public bool LornetecProjectFileExtensionEnabled
    {
        get => FeatureConfigurationRegistry.LornetecProjectFileExtensionEnabled.Value;
        set
        {
            FeatureConfigurationRegistry.LornetecProjectFileExtensionEnabled.Value = value;
            OnPropertyChanged(nameof(this.LornetecProjectFileExtensionEnabled));
            // Unlike most toggles here, this one also calls TriggerSettingsChanged after its own
            // notification; ShowLogsButton does the same.
            this.settingsState.TriggerSettingsChanged();
        }
    }

    public DropDownOptions<ThemeOption> ThemeOptions { get; private set; }

    public DropDownOption<ThemeOption> SelectedThemeOption
    {
        // Any stored theme other than the exact string "Green" maps to Blue, so an unknown stored
        // value such as "Red" shows as Blue.
        get => this.ThemeOptions.GetOption(GetOption(Configuration.Settings.Theme.Value));
        set
        {
            // A null selection leaves the theme and the stored setting unchanged.
            if (value == null)
            {
                return;
            }

            var theme = GetTheme(value.Value);

            // Picking the theme that is already stored returns early, skipping SetTheme and the
            // notification. With "Red" stored, picking Blue gives "Blue", which differs, so the
            // theme is applied and saved.
            if (theme == Configuration.Settings.Theme.Value)
            {
                return;
            }

            // The theme is applied to the UI first and only then written to the settings value.
            ThemeHelper.SetTheme(theme);
            Configuration.Settings.Theme.Value = theme;
            OnPropertyChanged(nameof(this.SelectedThemeOption));
        }
    }

    public enum ThemeOption
    {
        Blue,
        Green,
    }

    /// <summary>
    /// GetOption and GetTheme are inverses for the two enum values, and both fall back to Blue for
    /// anything else.
    /// </summary>
    private static ThemeOption GetOption(string theme)
    {
        return theme switch
        {
            "Green" => ThemeOption.Green,
            _ => ThemeOption.Blue,
        };
    }

    private static string GetTheme(ThemeOption theme)
    {
        return theme switch
        {
            ThemeOption.Green => "Green",
            _ => "Blue",
        };
    }

    private static DropDownOptions<ThemeOption> CreateThemeOptions()
    {
        return new DropDownOptions<ThemeOption>
        {
            (ThemeOption.Blue, Lornetec.Culture.Settings.Internal_Theme_Blue),
            (ThemeOption.Green, Lornetec.Culture.Settings.Internal_Theme_Green),
        };
    }

    private void InitializeThemeOptions()
    {
        this.ThemeOptions = CreateThemeOptions();
    }

    public IRelayCommand ShowChannelSwitchModalCmd => new RelayCommand(this.channelSwitchModalService.Show);

    public bool EnableLanguageSelectorInViewer
    {
        get => FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;
        set
        {
            FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value = value;
            OnPropertyChanged(nameof(this.EnableLanguageSelectorInViewer));
        }
    }

    public bool ShowLogsButton
    {
        get => FeatureConfigurationRegistry.ShowLogsButton.Value;
        set
        {
            FeatureConfigurationRegistry.ShowLogsButton.Value = value;
            OnPropertyChanged(nameof(this.ShowLogsButton));
            this.settingsState.TriggerSettingsChanged();
        }
    }

    #endregion

    private void LoadSettingsFile()
    {
        try
        {
            // The dialog opens in the last remembered file location.
            var initialDirectory = LastFileLocationProvider.LastFileLocation;
            using OpenFileDialog openFileDialog = new()
            {
                InitialDirectory = initialDirectory,
                Filter = "Json File|*.json",
            };
            // Cancelling or closing the dialog returns without touching any settings.
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            using DisposableTempFile tempFile = TempFileFactory.Default
                .AsCopyOfExistingFile(openFileDialog.FileName)
                .AsDisposable();
            FilePath tempFilePath = tempFile.FilePath;

            // The serializer reads the temporary copy rather than the chosen file, and the copy is
            // disposed when the try block ends.
            this.settingsSerializer.DeserializeSettings(tempFilePath);
        }
        catch (Exception ex)
        {
            // Any failure, whether from the dialog, the copy or deserialization, goes to the
            // shared exception handler and is not rethrown.
            ExceptionsPubSub.Instance.RequestHandling(ex);
        }
    }
}
