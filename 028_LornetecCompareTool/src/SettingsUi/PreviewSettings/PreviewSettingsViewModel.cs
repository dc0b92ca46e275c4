/*
 * Backs the preview settings choice of task runner. It offers three options as value and
 * display-text pairs, reports whether the registry entry is read-only, and shows an administrator
 * tooltip when it is. A new selection is written to FeatureConfigurationRegistry, while the
 * current selection is read through IDesktopSettingsProvider.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.Culture;
using Lornetec.Docx.Common;

namespace Lornetec.CompareTool.SettingsUi.PreviewSettings;

public class PreviewSettingsViewModel : ObservableRecipient, IDisposable
{
    private readonly IDesktopSettingsProvider desktopSettingsProvider;
    private readonly IRunnersService runnersService;
    private readonly ObservableCollection<object> taskRunnerTypes;

    public PreviewSettingsViewModel(IDesktopSettingsProvider desktopSettingsProvider, IRunnersService runnersService)
    {
        // Anonymous objects carry Value and DisplayText so a drop-down can bind its selected value
        // and its shown text by those property names.
        this.taskRunnerTypes = new ObservableCollection<object>
        {
            new { Value = TaskRunnerTypeOption.Default, DisplayText = Lornetec.Culture.Settings.TaskRunnerOption_Default },
            new { Value = TaskRunnerTypeOption.Process, DisplayText = Lornetec.Culture.Settings.TaskRunnerOption_Process },
            new { Value = TaskRunnerTypeOption.Thread, DisplayText = Lornetec.Culture.Settings.TaskRunnerOption_Thread },
        };

        this.desktopSettingsProvider = desktopSettingsProvider;
        this.runnersService = runnersService;
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Editable only when the registry entry is not read-only.
    /// </summary>
    public bool TaskRunnerTypeEnabled => !FeatureConfigurationRegistry.TaskRunnerType.IsReadOnly;

    public string TaskRunnerTypeTooltip
    {
        get
        {
            // When the entry is locked, the tooltip says an administrator configured it instead of
            // describing the options.
            if (!this.TaskRunnerTypeEnabled)
            {
                return Lornetec.Culture.Settings.ConfiguredByAdmin;
            }

            return Lornetec.Culture.Settings.TaskRunnerOption_ToolTip;
        }
    }

    public ObservableCollection<object> TaskRunnerTypes => this.taskRunnerTypes;

    public TaskRunnerTypeOption SelectedTaskRunnerType
    {
        get => this.desktopSettingsProvider.TaskRunnerTypeOption;
        set
        {
            // The new choice goes to the registry entry and is then announced; the getter reads
            // the value back through the provider.
            FeatureConfigurationRegistry.TaskRunnerType.Value = value;
            OnPropertyChanged(nameof(this.SelectedTaskRunnerType));
        }
    }

    private void ReloadRunnersWithNewSettings()
    {
        RunnerConfig runnerConfig = this.desktopSettingsProvider.ToRunnerConfig();
        this.runnersService.Reload(runnerConfig);
    }
}
