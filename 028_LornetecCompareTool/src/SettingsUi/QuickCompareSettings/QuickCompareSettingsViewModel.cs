/*
 * Backs the quick-compare settings panel, where the user picks a comparison output (SelectedType),
 * a follow-up action (SelectedAction, drawn from enabled exporters) and, for some exporters, which
 * output files to produce. Whenever the selections pass validation, they are serialized as a
 * CompareDescriptor into the registry-backed configuration, and Export copies the same JSON to the
 * clipboard. Loading runs TryLoadFromRegistry, which rebuilds the option lists through RefreshLim
 * and then restores saved selections in type, action, files order. Changing the type resets the
 * action, and changing the action clears the file choices. A settings-change event and a messenger
 * message rebuild the option lists, and a PropertyChanged self-subscription adds or removes the
 * "view" action depending on the chosen output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.HelpSection;
using Lornetec.Dms;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF;
using log4net;
using File = System.IO.File;

namespace Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

public class QuickCompareSettingsViewModel : ObservableRecipient, IDisposable
{ 
    private static readonly ILog Log4Net = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly IDispatcherWrapper _dispatcher;
    private readonly KnowledgeBaseService _kbService;
    private readonly SettingsState _settingsState;
    private readonly ClipboardService _clipboardService;
    private readonly IEnumerable<IOutputExporter> _outputExporters;

    private string _error;
    private ObservableCollection<QuickCompareOutputFiles> _filesList;
    /// <summary>
    /// Enabled exporters keyed by Id, built lazily by OutputExporters and replaced whenever the
    /// settings report a change.
    /// </summary>
    private Dictionary<ExporterId, IOutputExporter> _outputExporters2;
    private string _exportBtnContent = Culture.Settings.QuickCompare_CopyToClipboard;
    /// <summary>
    /// Serializes concurrent Export calls so that label changes and timer creation do not
    /// interleave.
    /// </summary>
    private readonly object _syncObject = new();
    private string _saveLocation;

    public QuickCompareSettingsViewModel(
        IDesktopSettingsProvider desktopSettingsProvider,
        IDispatcherWrapper dispatcherWrapper,
        IEnumerable<IOutputExporter> outputExporters,
        KnowledgeBaseService knowledgeBaseService,
        SettingsState settingState,
        ClipboardService clipboardService)
    {
        _desktopSettingsProvider = desktopSettingsProvider;
        _dispatcher = dispatcherWrapper;
        _outputExporters = outputExporters;
        _kbService = knowledgeBaseService;
        _settingsState = settingState;
        _clipboardService = clipboardService;
        _settingsState.SettingsChanged += OnSettingsChangedExportersChanged;

        // The recipient is held weakly by WeakReferenceMessenger, and the refresh is marshalled
        // through the dispatcher because the message may arrive on another thread.
        WeakReferenceMessenger.Default.Register<QuickCompareOutputFilesChangedMessage>(
            this,
            (_, _) => _dispatcher.Run(RefreshLim));
        // Self-subscription so that a change of SelectedType can show or hide the "view" action.
        PropertyChanged += OnPropertyChanged;
        // A blank or whitespace-only stored location falls back to the user's Documents folder.
        _saveLocation = string.IsNullOrWhiteSpace(FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value)
            ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            : FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value;
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A new command instance is built on every read, and its can-execute delegate always returns
    /// true.
    /// </summary>
    public ICommand LoadedCommand => new SafeCommand(_ => HandleLoadedCommand(), _ => true);

    private void HandleLoadedCommand()
    {
        TryLoadFromRegistry();
    }

    /// <summary>
    /// Change notification for this value comes from the Error setter.
    /// </summary>
    public bool ExportEnabled => string.IsNullOrWhiteSpace(Error);
    public bool ExportVisible => _desktopSettingsProvider.OneClickExportOptionsEnabled;

    public IRelayCommand ExportCmd => new RelayCommand(Export);

    /// <summary>
    /// Copies the serialized descriptor to the clipboard, switches the button label to the "copied"
    /// text, and restores it after two seconds through a one-shot timer.
    /// </summary>
    private void Export()
    {
        lock (_syncObject)
        {
            // Both selections are required because GetCompareDescriptor dereferences .Value on
            // each.
            if (SelectedType == null || SelectedAction == null)
            {
                return;
            }

            string comppareJson = GetCompareDescriptor().Serialize();
            _clipboardService.CopyToClipboard(comppareJson);
            ExportBtnContent = Culture.Settings.QuickCompare_Copied;
            // Each click creates its own timer; the tick handler stops the timer, so it fires only
            // once.
            DispatcherTimer dispatcherTimer = new() { Interval = TimeSpan.FromSeconds(2) };
            dispatcherTimer.Tick += HandleDispatchTimerTick;
            dispatcherTimer.Start();
        }
    }

    private void OnSettingsChangedExportersChanged(object? sender, EventArgs e)
    {
        // ToDictionary throws ArgumentException if two enabled exporters share an Id.
        _outputExporters2 = _outputExporters.Where(IsOutputExporterEnabled)
            .ToDictionary(exporter => exporter.Id);
        OnPropertyChanged("OutputExporters");
        ActionsList = GetActionsList();
        OnPropertyChanged("ActionsList");
    }

    /// <summary>
    /// Runs synchronously inside the SelectedType setter's OnPropertyChanged call, before that
    /// setter resets SelectedAction, so the previous action is still visible here. For example,
    /// switching to RedlineDocx while "view" is selected clears the action and removes "view" from
    /// the list, while switching to Redline puts "view" back at index 0.
    /// </summary>
    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(SelectedType))
        {
            return;
        }

        // A null type falls through to the else branch and re-adds the "view" option.
        var outputValue = SelectedType?.Value;
        if (outputValue is ComparisonOutput.RedlineDocx or ComparisonOutput.TrackChangesWord
                or ComparisonOutput.ChangedPages or ComparisonOutput.DeparturesTable)
        {
            if (SelectedAction == _comparisonNotApplicable)
            {
                SelectedAction = null;
                OnPropertyChanged(nameof(SelectedAction));
            }

            DisableNotApplicableOption();
        }
        else
        {
            EnableNotApplicableOption();
        }
    }

    /// <summary>
    /// ContainsKey is checked before the indexer so that an action with no enabled exporter yields
    /// false instead of throwing KeyNotFoundException.
    /// </summary>
    public bool IsFilesColVisible => SelectedAction != null && OutputExporters.ContainsKey(SelectedAction.Value) &&
                                     OutputExporters[SelectedAction.Value].SupportsMultiple;

    public bool IsComparisonTypeSelected => SelectedType != null;

    public RelayCommand OpenHelpCmd => new(StartHelpArticle);

    public bool IsLocalSaveColVisible => SelectedAction is { Value: ExporterId.Save };


    /// <summary>
    /// Each new value is written through to the registry setting immediately.
    /// </summary>
    public string SaveLocation
    {
        get => _saveLocation;
        set
        {
            if (value == _saveLocation)
            {
                return;
            }
            _saveLocation = value;
            FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Has no backing field; the registry setting itself holds the value.
    /// </summary>
    public bool OpenQuickSaveLocation
    {
        get => FeatureConfigurationRegistry.QuickCompareQuickSaveOpenLocation.Value;
        set
        {
            if (value == FeatureConfigurationRegistry.QuickCompareQuickSaveOpenLocation.Value)
            {
                return;
            }
            FeatureConfigurationRegistry.QuickCompareQuickSaveOpenLocation.Value = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The dialog is shown through the dispatcher with MainWindow as its owner, and only a result
    /// of true updates SaveLocation, so cancelling (false or null) leaves it unchanged.
    /// </summary>
    public RelayCommand SelectSaveLocationCommand => new(() =>
    {
        FolderPicker folderPicker = new();
        _dispatcher.Run(() =>
        {
            var mainCompareWindow = WindowDialogHelper.FindWindowOfType<MainWindow>();
            if (folderPicker.ShowDialog(mainCompareWindow) == true)
            {
                SaveLocation = folderPicker.ResultPath;
            }
        });
    });

    private void StartHelpArticle()
    {
        _kbService.HandleOpenKnowledgeBaseArticle(HelpArticleKey.QuickCompareSettings);
    }

    public DropDownOptions<ComparisonOutput> ComparisonTypeOptions { get; private set; }

    /// <summary>
    /// QuickCompare mode offers only the side-by-side output, with no license check. Other modes
    /// offer six outputs filtered by license, which can produce an empty list.
    /// </summary>
    private DropDownOptions<ComparisonOutput> GetComparisonTypeOptions()
    {
        if (_desktopSettingsProvider.CompareToolMode == CompareToolMode.QuickCompare)
        {
            return new DropDownOptions<ComparisonOutput>
            {
                (ComparisonOutput.Lornetec, Culture.Settings.QuickCompare_SideBySide_Label)
            };
        }

        return new DropDownOptions<ComparisonOutput>(new[]
            {
                (ComparisonOutput.Redline, Culture.Settings.QuickCompare_RedlinePdf_Label),
                (ComparisonOutput.ChangedPages, Culture.Settings.QuickCompare_RedlineChangedPagesOnlyPdf_Label),
                (ComparisonOutput.RedlineDocx, Culture.Settings.QuickCompare_RedlineDocx_Label),
                (ComparisonOutput.TrackChangesWord, Culture.Settings.QuickCompare_TrackedChangesDocx_Label),
                (ComparisonOutput.Lornetec, Culture.Settings.QuickCompare_SideBySidePdf_Label),
                (ComparisonOutput.DeparturesTable, Culture.Settings.QuickCompare_DeparturesTableDocx_Label)
            }
            .Where(o => LicenseFeatureGate.IsOutputAccessible(o.Item1))
            .ToList());
    }

    private DropDownOption<ComparisonOutput> _selectedType;

    /// <summary>
    /// Order matters: the PropertyChanged handlers run first, then resetting the action clears the
    /// file choices, and then HandleTypeChange runs. With the action now null, validation stores
    /// the "select next action" error and nothing is persisted.
    /// </summary>
    public DropDownOption<ComparisonOutput> SelectedType
    {
        get => _selectedType;
        set
        {
            if (value == _selectedType)
            {
                return;
            }

            _selectedType = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsComparisonTypeSelected));

            // Reset dependencies
            SelectedAction = null;

            HandleTypeChange();
        }
    }

    /// <summary>
    /// ValidateUI sets Error itself on failure, so this method only clears Error and persists when
    /// the whole selection is valid; an incomplete state is never written to the registry.
    /// </summary>
    private void HandleTypeChange()
    {
        var error = ValidateUI();

        if (!string.IsNullOrWhiteSpace(error))
        {
            return;
        }

        Error = null;
        SaveQuickCompareToRegistry();
    }

    /// <summary>
    /// Checks run in order and the first failure is stored in Error. For example, with a type and a
    /// multi-file exporter chosen but every file unchecked, the result is the "select at least one
    /// output file" message. The columnName argument is not used.
    /// </summary>
    private string ValidateUI(string columnName = null)
    {
        if (SelectedType == null)
        {
            Error = Culture.Settings.QuickCompare_Validation_SelectComparisonOutput;
            return Error;
        }

        if (SelectedAction == null)
        {
            Error = Culture.Settings.QuickCompare_Validation_SelectNextAction;
            return Error;
        }

        // The file check applies only when the files column is shown; a null FilesList skips it.
        if (SelectedType != null && IsFilesColVisible && FilesList != null)
        {
            if (FilesList.All(f => f.IsChecked == false))
            {
                Error = Culture.Settings.QuickCompare_Validation_SelectAtLeastOneOutputFile;
                return Error;
            }
        }

        return null;
    }

    /// <summary>
    /// Also raises IsNotValid and ExportEnabled, because both are derived from Error.
    /// </summary>
    public string Error
    {
        get => _error;
        set
        {
            if (value == _error)
            {
                return;
            }

            _error = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsNotValid));
            OnPropertyChanged(nameof(ExportEnabled));
        }
    }

    /// <summary>
    /// Runs full validation on each read, so reading it can change Error as a side effect.
    /// </summary>
    public string this[string columnName] => ValidateUI(columnName);

    public bool IsNotValid => !string.IsNullOrWhiteSpace(Error);

    /// <summary>
    /// Built on first access from exporters that are enabled for the simple action source.
    /// </summary>
    public Dictionary<ExporterId, IOutputExporter> OutputExporters => _outputExporters2 ??= _outputExporters.Where(IsOutputExporterEnabled).ToDictionaryIgnoringDoubles(e => e.Id);

    public DropDownOptions<ExporterId> ActionsList { get; private set; }

    /// <summary>
    /// Places the "view" option first, followed by one entry per enabled exporter; with only the
    /// Save exporter enabled, the result is [view, Save].
    /// </summary>
    private DropDownOptions<ExporterId> GetActionsList()
    {
        DropDownOptions<ExporterId> options = new() { _comparisonNotApplicable };
        OutputExporters.ForEach(o => options.Add((o.Key, o.Value.Label)));
        return options;
    }

    /// <summary>
    /// Show the Comparison not applicable label options
    /// </summary>
    private void EnableNotApplicableOption()
    {
        // Only index 0 is inspected, which relies on the shared option instance always sitting at
        // the front when present.
        if (ActionsList.FirstOrDefault() != _comparisonNotApplicable)
        {
            ActionsList.Insert(0, _comparisonNotApplicable);
        }
    }

    /// <summary>
    /// Hide Comparison not applicable Label options
    /// </summary>
    private void DisableNotApplicableOption()
    {
        if (ActionsList.FirstOrDefault() == _comparisonNotApplicable)
        {
            ActionsList.Remove(_comparisonNotApplicable);
        }
    }

    /// <summary>
    /// This is shown as "view" and maps to no exporter (ExporterId.None: view only); it is compared by
    /// reference in Enable and Disable.
    /// </summary>
    private readonly DropDownOption<ExporterId> _comparisonNotApplicable =
        new(ExporterId.None, Culture.Settings.QuickCompare_ViewWithLornetec);

    private DropDownOption<ExporterId> _selectedAction;

    /// <summary>
    /// Clearing the file list empties the cache, so the next FilesList read rebuilds it from
    /// QuickCompareHelper and choices made under the previous action are dropped.
    /// </summary>
    public DropDownOption<ExporterId> SelectedAction
    {
        get => _selectedAction;
        set
        {
            if (Equals(value, _selectedAction))
            {
                return;
            }

            _selectedAction = value;

            OnPropertyChanged();

            FilesList?.Clear();
            OnPropertyChanged(nameof(FilesList));

            OnPropertyChanged(nameof(IsLocalSaveColVisible));
            OnPropertyChanged(nameof(IsFilesColVisible));

            // Revalidates and persists when the new action completes a valid selection.
            HandleTypeChange();
        }
    }

    /// <summary>
    /// Returns null until a type is chosen. The list is rebuilt whenever the cache is null or
    /// empty, so a helper that returns no files causes a rebuild on every read.
    /// </summary>
    public ObservableCollection<QuickCompareOutputFiles> FilesList
    {
        get
        {
            if (SelectedType == null)
            {
                return null;
            }

            if (_filesList == null || _filesList.Count == 0)
            {
                _filesList = new ObservableCollection<QuickCompareOutputFiles>(
                    QuickCompareHelper.GetAllOutputFilesForCompareType(SelectedType.Value));
            }

            return _filesList;
        }
    }

    public string ExportBtnContent
    {
        get => _exportBtnContent;
        set
        {
            if (value == _exportBtnContent)
            {
                return;
            }

            _exportBtnContent = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// The guard is needed because GetCompareDescriptor dereferences both selections.
    /// </summary>
    private void SaveQuickCompareToRegistry()
    {
        if (SelectedType == null || SelectedAction == null)
        {
            return;
        }

        CompareDescriptor compareDescriptor = GetCompareDescriptor();

        FeatureConfigurationRegistry.QuickCompare.Value = compareDescriptor.Serialize();
    }

    /// <summary>
    /// When the files column is visible, only checked files are kept, which can give an empty list;
    /// otherwise the list holds just CompareFileType.Default. The constructor arguments are
    /// overwritten by the initializer.
    /// </summary>
    private CompareDescriptor GetCompareDescriptor()
    {
        var files = IsFilesColVisible && FilesList != null
            ? FilesList.Where(f => f.IsChecked).Select(f => f.FileType).AsImmutableValueList()
            : new[] { CompareFileType.Default }.AsImmutableValueList();
        CompareDescriptor compareDescriptor =
            new(ComparisonOutput.Lornetec,
                ExporterId.None)
            {
                ComparisonType = SelectedType.Value,
                Action = SelectedAction.Value,
                Files = files
            };
        return compareDescriptor;
    }

    /// <summary>
    /// Selections are restored in a fixed order because setting the type resets the action, and
    /// setting the action clears the file choices. Saved values with no matching option become null
    /// through FirstOrDefault. Any exception is logged and not rethrown.
    /// </summary>
    private void TryLoadFromRegistry()
    {
        // Rebuilds the lists first so that the lookups below match the current option instances.
        RefreshLim();

        try
        {
            var compareDescriptor = _desktopSettingsProvider.QuickCompare;

            if (compareDescriptor == null)
            {
                return;
            }

            SelectedType = ComparisonTypeOptions.FirstOrDefault(t => t.Value == compareDescriptor.ComparisonType);
            SelectedAction = ActionsList.FirstOrDefault(a => a.Value == compareDescriptor.Action);
            FilesList?.ForEach(item => item.IsChecked = item.FileType.IsAnyOf(compareDescriptor.Files));
            // Runs validation again after the files are restored, so the file check is included
            // and a valid state is re-persisted.
            HandleTypeChange();

            // The setters stay silent when a value is unchanged, so these notifications make sure
            // bindings refresh after loading.
            OnPropertyChanged(nameof(SelectedType));
            OnPropertyChanged(nameof(SelectedAction));
            OnPropertyChanged(nameof(FilesList));
            OnPropertyChanged(nameof(IsFilesColVisible));
        }
        catch (Exception e)
        {
            Log4Net.Error("Error while loading saved quick compare.", e);
        }
    }

    /// <summary>
    /// Replaces both option lists and drops the cached files, but keeps the cached exporter
    /// dictionary.
    /// </summary>
    private void RefreshLim()
    {
        ComparisonTypeOptions = GetComparisonTypeOptions();
        ActionsList = GetActionsList();
        _filesList = null;
        OnPropertyChanged(nameof(ComparisonTypeOptions));
        OnPropertyChanged(nameof(ActionsList));
        OnPropertyChanged(nameof(FilesList));
    }

    private void HandleDispatchTimerTick(object? sender, EventArgs e)
    {
        (sender as DispatcherTimer)?.Stop();
        ExportBtnContent = Culture.Settings.QuickCompare_CopyToClipboard;
    }

    /// <summary>
    /// Enablement is checked against the simple action source only.
    /// </summary>
    private bool IsOutputExporterEnabled(IOutputExporter e) =>
        _desktopSettingsProvider.IsActionEnabled(e.Id, ActionSource.Simple);
}
