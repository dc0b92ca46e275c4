/*
 * Keeps the main window's tab list and the commands behind its toolbar. Tabs come from wizard
 * scopes, from the web frame manager, or from comparison viewers built in child IoC scopes.
 * Closing goes from CloseTabByIdAsync to HandleTabClosedAsync, which disposes the tab's content
 * and closes the window once the list is empty. Messenger handlers swap a finished wizard for its
 * viewer, update headers, close tabs and answer selection requests. The SelectedTab setter and the
 * collection change handler together keep the selection status, the recency history and the
 * 1-based tab numbers in step.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using log4net;
using Lornetec.Ioc;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Exporters.AllTabs;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Shell;
using Lornetec.CompareTool.DeparturesViewer;
using Lornetec.CompareTool.LogsViewer;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.CompareTool.WebFrameManagement;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using ElraVan.Hosting.Avalonia;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetFramework.Extensions;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.BackgroundWorker;

namespace Lornetec.CompareTool.ComparisonDisplay;

public class MainWindowViewModel : LornetecViewModelBase
{
    /// <summary>
    /// Static, so every window instance shares it; it records the failures that the disposal and
    /// swap paths swallow.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(MainWindowViewModel));
    
    /// <summary>
    /// The UI work below goes through Run. OpenNewComparison and FindAndFocusComparisonTab read
    /// values right after Run returns, so they only get a non-null result when Run has executed the
    /// delegate by then.
    /// </summary>
    private readonly IDispatcherWrapper _dispatcher;
    /// <summary>
    /// Each comparison or wizard tab gets its own child scope from here, and the TabItemModel is
    /// handed that scope.
    /// </summary>
    private readonly IocContainer _container;
    private readonly KnowledgeBaseService _knowledgeBaseService;
    private readonly IDesktopSettingsProvider _settingsProvider;
    private readonly SettingsState _settingsState;
    private readonly IWebFrameManager _webFrameManager;
    private readonly IShellLocator _shellLocator;
    /// <summary>
    /// Close paths call MarkClosing, Release or Dispose on this store, depending on how a tab
    /// leaves the list.
    /// </summary>
    private readonly NativeContentStore _contentStore;
    private readonly WpfTabContentFactory _tabContentFactory;
    private readonly IDialogService _dialogService;

    // Returns the content area's current size so newly built comparison tabs start
    // at the right dimensions.
    public Func<System.Drawing.Size>? ContentAreaSize { get; set; }

    /// <summary>
    /// Every change to this collection runs TabsOnCollectionChanged, which prunes the history and
    /// renumbers the tabs.
    /// </summary>
    public ObservableCollection<TabItemModel> Tabs { get; } = new();

    // Tab ids, in the order they were most recently selected
    private readonly List<TabId> _tabHistory = new();

    private TabItemModel? _selectedTab;
    public TabItemModel? SelectedTab
    {
        get => _selectedTab;
        set
        {
            var old = _selectedTab;
            // SetProperty returns false when the value is unchanged, so reselecting the same tab
            // changes neither the statuses nor the history.
            if (!SetProperty(ref _selectedTab, value)) return;
            if (old != null) old.SelectionStatus = "Deselected";
            if (value != null) value.SelectionStatus = "Selected";
            if (value?.Id != null) AddToHistory(value.Id); // Store latest selected item in history
            // Raised so bindings re-read WindowTitle on every selection change; the name is a
            // literal string, so it will not follow a rename.
            OnPropertyChanged("WindowTitle");
        }
    }

    public MainWindowViewModel(IDispatcherWrapper dispatcher, IocContainer container,
        IWindowConfigurationProvider windowConfigurationProvider, KnowledgeBaseService knowledgeBaseService,
        IDesktopSettingsProvider desktopSettingsProvider, SettingsState settingState, IWebFrameManager webFrameManager,
        IShellLocator shellLocator, NativeContentStore contentStore,
        WpfTabContentFactory tabContentFactory, IDialogService dialogs) :
        base(windowConfigurationProvider)
    {
        _dispatcher = dispatcher;
        _container = container;
        _shellLocator = shellLocator;
        _contentStore = contentStore;
        _tabContentFactory = tabContentFactory;
        _knowledgeBaseService = knowledgeBaseService;
        _settingsProvider = desktopSettingsProvider;
        _settingsState = settingState;
        _webFrameManager = webFrameManager;
        _dialogService = dialogs;

        // Commands
        OpenSettingsCommand = new RelayCommand(() => WeakReferenceMessenger.Default.Send(new OpenSettingsMessage(null)));
        OpenKnowledgeBaseCmd = new RelayCommand(OnOpenKnowledgeBaseLauncherAppClick);
        AddNewComparisonCommand = new RelayCommand(AddNewComparisonTab);
        OpenCompareSelectorInWindowCmd = new RelayCommand(OnOpenComparisonSelectorInWindowClick);
        OpenLogsCommand = new RelayCommand(OpenLogsTab);
        ExportAllTabsCommand = new RelayCommand(ExportAllTabs);
        // The close task is discarded, so the command returns before the tab's disposal finishes;
        // a null tab or id does nothing.
        CloseTabCommand = new RelayCommand<TabItemModel>(tab => { if (tab?.Id != null) _ = CloseTabByIdAsync(tab.Id); });

        // Listen to messages
        WeakReferenceMessenger.Default.Register<ShowComparisonMessage>(this, OnShowComparisonMessageReceived);
        WeakReferenceMessenger.Default.Register<UpdateTabHeaderForViewMessage>(this, OnTitleUpdateMessageReceived);
        WeakReferenceMessenger.Default.Register<CloseTabMessage>(this, OnCloseTabMessageReceived);
        WeakReferenceMessenger.Default.Register<SelectTabRequest>(this, OnSelectTabMessageReceived);

        // Listen to tab changes
        Tabs.CollectionChanged += TabsOnCollectionChanged;

        // When settings change, refresh the visibility of the toolbar buttons
        _settingsState.SettingsChanged += Settings_SettingsChanged;
    }
    
    /// <summary>
    /// The refresh is routed through the dispatcher wrapper instead of raising the notifications
    /// directly on the event's thread.
    /// </summary>
    private void Settings_SettingsChanged(object? sender, EventArgs e) => _dispatcher.Run(RefreshSettingsProperties);

    /// <summary>
    /// These three properties compute their values from the settings provider on each read, so
    /// raising the change is enough to refresh the toolbar.
    /// </summary>
    private void RefreshSettingsProperties()
    {
        OnPropertyChanged(nameof(ShowAddComparisonButton));
        OnPropertyChanged(nameof(OpenCompareSelectorInWindowBtnVisible));
        OnPropertyChanged(nameof(ShowLogsButton));
    }

    public ICommand OpenSettingsCommand { get; }
    public ICommand OpenKnowledgeBaseCmd { get; }
    public ICommand AddNewComparisonCommand { get; }
    public ICommand OpenCompareSelectorInWindowCmd { get; }
    public ICommand OpenLogsCommand { get; }
    public ICommand ExportAllTabsCommand { get; }
    public ICommand CloseTabCommand { get; }

    private void OnOpenComparisonSelectorInWindowClick()
    {
        // No launcher parameters are passed from the toolbar button.
        IComparisonLauncherParams? migrationParams = null;
        WeakReferenceMessenger.Default.Send(new OpenCompareSelectorWindowMessage(migrationParams));
    }

    public bool ShowAddComparisonButton => !_settingsProvider.UseCompareSelectorInWindow;
    public bool ShowLogsButton => _settingsProvider.ShowLogsButton;
    /// <summary>
    /// With UseCompareSelectorInWindow on, the add button is hidden and this button is shown; with
    /// it off, this button shows only if ShowOpenCompareSelectorInWindow is set.
    /// </summary>
    public bool OpenCompareSelectorInWindowBtnVisible => _settingsProvider.UseCompareSelectorInWindow || _settingsProvider.ShowOpenCompareSelectorInWindow;

    /// <summary>
    /// Tells the browser of every tab that the window moved, so the hosted frames follow it.
    /// </summary>
    public void NotifyHostedFramesMoved()
    {
        // Only tabs whose content is a NativeTabContentBase are told; other content is skipped.
        foreach (var tab in Tabs)
        {
            (tab.Content as NativeTabContentBase)?.NotifyHostMoved();
        }
    }

    /// <summary>
    /// Unknown ids return at once. Neighbour example: with tabs A, B, C and selected B (index 1)
    /// closed, the list becomes A, C and Tabs[min(1, 1)] = C is selected; closing selected C (index
    /// 2) gives min(2, 1) = 1, so B.
    /// </summary>
    internal async Task CloseTabByIdAsync(TabId id)
    {
        var tab = Tabs.FirstOrDefault(t => t.Id == id);
        if (tab == null) return;

        var index = Tabs.IndexOf(tab);
        var wasSelected = SelectedTab == tab;

        // Close the frame and its resources
        _contentStore.MarkClosing(tab);
        // Removal fires TabsOnCollectionChanged, which drops the id from the history and renumbers
        // the rest.
        Tabs.Remove(tab);

        if (wasSelected && Tabs.Count > 0) SelectedTab = Tabs[Math.Min(index, Tabs.Count - 1)];
        await HandleTabClosedAsync(tab);
    }

    // Disposes the content of a tab that is already out of the list, then
    // closes the window once nothing is left.
    internal async Task HandleTabClosedAsync(TabItemModel tab)
    {
        // Failures here are logged, not rethrown, so the empty-window check below still runs.
        try
        {
            _contentStore.Dispose(tab);
            await _webFrameManager.CloseTabAsync(tab);
        }
        catch (Exception e)
        {
            Log.Error("Error disposing a closed tab", e);
        }

        // Only an empty list closes the window; a swap inserts the viewer before the wizard is
        // removed, so it never reaches this with zero tabs.
        if (Tabs.Count == 0) _dispatcher.Run(CloseWindow); // To close the main window
    }
    
    // When we close the main window, we need to dispose all the content that is in the main window as well
    internal async Task DisposeAllTabsAsync()
    {
        // A snapshot is walked so the live list is not changed during iteration; one failing tab
        // is logged and the rest are still disposed.
        foreach (var tab in Tabs.ToList())
        {
            try
            {
                _contentStore.Dispose(tab);
                await _webFrameManager.CloseTabAsync(tab);
            }
            catch (Exception e)
            {
                Log.Error("Error disposing a tab on window close", e);
            }
        }
        // Clear raises a Reset event without OldItems, so TabsOnCollectionChanged only renumbers
        // here and leaves _tabHistory as it is.
        Tabs.Clear();
    }
    
    #region Open Tab Functions

    private void OnOpenKnowledgeBaseLauncherAppClick() =>
        _knowledgeBaseService.HandleOpenKnowledgeBaseArticle(HelpArticleKey.Launcher);

    // Swaps the wizard tab for the comparison viewer in place, so the tab keeps
    // its position and selection instead of being closed and re-added.
    private async void OnShowComparisonMessageReceived(object recipient, ShowComparisonMessage msg)
    {
        // The wizard tab may have been closed while the comparison was running.
        if (Tabs.FirstOrDefault(t => t.Id.Id == msg.TabId.Id) is not { } wizardTab) return;

        // When TryClaim returns false, the viewer gets no owned run and only keeps msg.Run as a
        // reference.
        var ownedRun = msg.TryClaim() ? msg.OwnedRun : null;
        TabItemModel viewerTab;
        try
        {
            // If building fails, the claimed run is disposed and the wizard tab stays where it is.
            viewerTab = BuildViewerTab(msg, wizardTab);
        }
        catch (Exception e)
        {
            Log.Error("Could not build the comparison viewer tab", e);
            ownedRun?.Dispose();
            return;
        }
        // From here on the viewer tab holds the run, and only the swap failure branch below may
        // release it.
        viewerTab.OwnedRun = ownedRun;
        viewerTab.Run = msg.Run;

        try
        {
            await SwapWizardForViewerAsync(wizardTab, viewerTab);
        }
        catch (Exception e)
        {
            Log.Error("Could not show the comparison viewer tab", e);
            // If the tab still exists, it owns the comparison - let it be
            if (!Tabs.Contains(viewerTab)) viewerTab.OwnedRun?.Dispose();
        }
    }

    /// <summary>
    /// The viewer is built without an owned run; the message handler assigns it after this returns.
    /// </summary>
    internal virtual TabItemModel BuildViewerTab(ShowComparisonMessage msg, TabItemModel wizardTab)
    {
        // Reuse the wizard tab's id so SelectTabRequest keeps matching the tab.
        var viewerTab = CreateViewerTab(msg.Result, msg.TempFiles, msg.Config, null, restored: false, id: wizardTab.Id);

        // A tab that is not selected starts at the content area's current size.
        if (SelectedTab != wizardTab
            && viewerTab.Content is ComparisonTabContent ct
            && ContentAreaSize?.Invoke() is { } size)
        {
            // A selected wizard is left out here, because its viewer takes the selection and the
            // visible area.
            ct.SetExpectedContainerSize(size.Width, size.Height);
        }
        return viewerTab;
    }

    /// <summary>
    /// Restored tabs do not own their temp files, while new ones do. A null result throws before
    /// any scope is started.
    /// </summary>
    public TabItemModel CreateViewerTab(IComparisonResult result, CompareWindowTempFilesSetBase tempFilesSet,
        ComparisonViewerConfig config, IDisposable? ownedRun, bool restored = false, TabId? id = null)
    {
        ArgumentNullException.ThrowIfNull(result);
        var scope = _container.StartChildScope(
            new ComparisonWindowModule(new ComparisonWindowContext(result.Ctx, tempFilesSet, config, result)
            {
                Restored = restored,
                OwnsTempFiles = !restored
            }, result));
        ComparisonTabContent content;
        try
        {
            // If resolving the content fails, the child scope is disposed before rethrowing, so no
            // scope is left without a tab to own it.
            content = scope.Resolve<ComparisonTabContent>();
        }
        catch
        {
            scope.Dispose();
            throw;
        }

        // With no id given, a fresh TabId is made. The icon key is the left input's lowercased
        // file extension, or empty when there is no original file name.
        return new TabItemModel(id ?? new TabId(), content.ViewModel.WindowTitle, content, scope,
            result.Ctx.LeftInput.OriginalFileName?.Extension.ToLowerInvariantString() ?? "")
        {
            OwnedRun = ownedRun
        };
    }

    /// <summary>
    /// Replaces a wizard with its viewer at the same index. For example, a wizard at index 2 is
    /// followed by the viewer inserted at 2, which moves the wizard to 3 before it is removed.
    /// </summary>
    internal async Task SwapWizardForViewerAsync(TabItemModel wizardTab, TabItemModel viewerTab)
    {
        var index = Tabs.IndexOf(wizardTab);
        var wasSelected = SelectedTab == wizardTab;

        // The user's custom header moves to the viewer.
        viewerTab.CustomHeader = wizardTab.CustomHeader;

        // Inserting before removing keeps the list from ever being empty, so HandleTabClosedAsync
        // does not close the window. It also lets the selection move straight to the viewer.
        Tabs.Insert(index, viewerTab);
        if (wasSelected) SelectedTab = viewerTab;
        Tabs.Remove(wizardTab);

        // The wizard is released from the store here, where CloseTabByIdAsync calls MarkClosing
        // instead.
        _contentStore.Release(wizardTab);
        await HandleTabClosedAsync(wizardTab);
    }

    private void OnTitleUpdateMessageReceived(object recipient, UpdateTabHeaderForViewMessage msg) =>
        UpdateComparisonHeader(msg);

    /// <summary>
    /// Updates the header and the icon of the tab that shows the message's view.
    /// </summary>
    private void UpdateComparisonHeader(UpdateTabHeaderForViewMessage msg)
    {
        // The tab is matched by reference to msg.View; a view that belongs to no tab in this
        // window is ignored.
        _dispatcher.Run(() =>
        {
            var tab = Tabs.FirstOrDefault(t => ReferenceEquals(t.Content, msg.View));
            if (tab == null) return;
            tab.Header = msg.NewHeader;
            tab.Icon = msg.NewIcon;
        });
    }

    /// <summary>
    /// Returns the new tab's view model, or null when the dispatcher did not run the delegate.
    /// </summary>
    public CompareWindowViewModel? OpenNewComparison(IComparisonResult result, CompareWindowTempFilesSetBase tempFilesSet,
        ComparisonViewerConfig config, ComparisonRunScope? run = null)
    {
        CompareWindowViewModel? viewModel = null;
        IDisposable? ownedRun = null;
        var handedOver = false;
        try
        {
            _dispatcher.Run(() =>
            {
                // The tab gets its own share of the run; it is handed over only if CreateViewerTab
                // succeeds.
                ownedRun = run?.Share();
                var tab = CreateViewerTab(result, tempFilesSet, config, ownedRun);
                // Set right after creation succeeds. If CreateViewerTab throws, this stays false
                // and the finally block disposes the share.
                handedOver = true;
                tab.Run = run;
                viewModel = ((ComparisonTabContent)tab.Content).ViewModel;
                Tabs.Add(tab);
                SelectedTab = tab;
            });
        }
        finally
        {
            // The run share is only ours to release if no tab took it over
            if (!handedOver) ownedRun?.Dispose();
        }
        return viewModel;
    }

    /// <summary>
    /// Only comparison tabs are searched. The first one whose ComparisonId matches is selected;
    /// with no match, null is returned and the selection stays.
    /// </summary>
    public CompareWindowViewModel? FindAndFocusComparisonTab(ComparisonId id)
    {
        CompareWindowViewModel? viewModel = null;
        _dispatcher.Run(() =>
        {
            var tab = Tabs.FirstOrDefault(t => t.Content is ComparisonTabContent ct && ct.ComparisonId == id);
            if (tab == null) return;
            SelectedTab = tab;
            viewModel = ((ComparisonTabContent)tab.Content).ViewModel;
        });
        return viewModel;
    }

    // Closes the tab named in the message.
    private void OnCloseTabMessageReceived(object recipient, CloseTabMessage msg) =>
        _dispatcher.Run(() => CloseTabByIdAsync(msg.Value));

    // Selects the requested tab and replies when it is found.
    private void OnSelectTabMessageReceived(object recipient, SelectTabRequest msg)
    {
        if (msg.HasReceivedResponse) return; // Already replied to. Skip this one.
        
        // The lookup happens before dispatching, and only the selection change runs through the
        // dispatcher.
        var tab = Tabs.FirstOrDefault(t => t.Id == msg.TabId);
        if (tab == null) return;
        
        _dispatcher.Run(() =>
        {
            SelectedTab = tab;
            return tab;
        });
        // Replying sets HasReceivedResponse, so other recipients of the same request stop at the
        // check above.
        msg.Reply(true);
    }

    public void AddNewComparisonTab()
    {
        // The wizard, its tab id and its view model are all resolved from the same child scope,
        // and the tab then owns that scope.
        var scope = _container.StartChildScope(new WizardIocModule());
        var wizard = scope.Resolve<CompareWizard>();
        var id = scope.Resolve<TabId>();
        var wizardViewModel = scope.Resolve<CompareSelectorViewModel>();
        // Set before the content is created, so the selector knows it is hosted in a tab.
        wizardViewModel.IsInTabHost = true;
        var tab = new TabItemModel(id, Culture.CompareSelector.Title_Normal, _tabContentFactory.Create(Culture.CompareSelector.Title_Normal, wizard), scope,
            "");
        Tabs.Add(tab);
        SelectedTab = tab;
    }

    public void OpenLogsTab()
    {
        // Opening the logs frame runs through BrowserTabGuard together with the dialog service.
        BrowserTabGuard.Run(() => OpenWebFrameTab<LogsWebFrame>(), _dialogService);
    }

    public void OpenDeparturesTab(string jsonFilePath, DeparturesViewerCallbacks callbacks,
        object? nextSteps = null, object? profiles = null)
    {
        var tab = OpenWebFrameTab<DeparturesWebFrame>();

        // If the content has no departures frame, only an error is logged and the tab stays open
        // without data.
        if ((tab.Content as WebFrameTabContent)?.Frame is not DeparturesWebFrame frame)
        {
            Log.Error($"Departures tab content has no DeparturesWebFrame DataContext (content: {tab.Content?.GetType().Name ?? "null"}); table not loaded");
            return;
        }
        frame.SetData(jsonFilePath, callbacks, nextSteps, profiles);
    }

    public bool HasDeparturesTab() => DeparturesWebFrames().Any();

    // Tells the open departures viewer (if any) that its rerun failed.
    // Returns true when a viewer was told.
    public bool TryNotifyDeparturesRerunFailed(string? reason)
    {
        // Only the first departures frame is notified, even when several are open.
        var tab = DeparturesWebFrames().FirstOrDefault();
        if (tab == null) return false;
        tab.PushRerunFailed(reason);
        return true;
    }

    /// <summary>
    /// Content that is not a WebFrameTabContent maps to null, and OfType drops those along with
    /// every other frame type.
    /// </summary>
    private IEnumerable<DeparturesWebFrame> DeparturesWebFrames() =>
        Tabs.Select<TabItemModel, IWebFrame?>(t => (t.Content as WebFrameTabContent)?.Frame).OfType<DeparturesWebFrame>();

    /// <summary>
    /// The manager may return a tab that already exists. If it is already in this window it is just
    /// selected; if another window holds it, that window is activated and this window's selection
    /// is left alone.
    /// </summary>
    private TabItemModel OpenWebFrameTab<TWebFrame>() where TWebFrame : class, IWebFrame
    {
        var tab = _webFrameManager.Open<TWebFrame>();
        if (!Tabs.Contains(tab))
        {
            // Singleton web frames: if another window already owns a tab for it,
            // focus that window instead of opening a second instance.
            if (FindTabOwner(tab) is { } owner)
            {
                owner.ViewModel.SelectedTab = tab;
                owner.Shell.Activate();
                return tab;
            }
            Tabs.Add(tab);
        }
        SelectedTab = tab;
        return tab;
    }

    private (IShellWindow Shell, MainWindowViewModel ViewModel)? FindTabOwner(TabItemModel tab)
    {
        foreach (var shell in _shellLocator.EnumerateShells())
        {
            // Shells come back as tuples; Item2 is the window's view model, and this window is
            // skipped.
            if (shell.Item2 != this && shell.Item2.Tabs.Contains(tab)) return shell;
        }
        return null;
    }

    /// <summary>
    /// Recently used tabs, ordered by usage - latest first.
    /// </summary>
    public IEnumerable<TabItemModel> RecentTabs => _tabHistory.Join(Tabs, id => id, tab => tab.Id, (_, tab) => tab);

    /// <summary>
    /// Moves a tab id to the front of the history.
    /// </summary>
    private void AddToHistory(TabId tabId)
    {
        // Removing before inserting keeps each id in the history once. For example, selecting B in
        // [A, B, C] gives [B, A, C].
        _tabHistory.Remove(tabId);
        _tabHistory.Insert(0, tabId);
    }

    // Removes tabs that are gone from the history and renumbers the tabs
    private void TabsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // OldItems is only present for removals and replacements. The id is checked against the
        // remaining tabs because a swapped-in viewer reuses the wizard's id, so its history entry
        // must survive the wizard's removal.
        if (e.OldItems != null)
        {
            foreach (TabItemModel t in e.OldItems)
            {
                if (Tabs.All(tab => tab.Id != t.Id)) _tabHistory.Remove(t.Id);
            }
        }
        ResequenceTabs();
    }
    
    // Update TabItemModel.TabIndex on each tab
    private void ResequenceTabs()
    {
        // Numbers are 1-based: three tabs get 1, 2 and 3, and every tab after a change is
        // renumbered.
        for (var i = 0; i < Tabs.Count; i++)
            Tabs[i].TabIndex = i + 1;
    }
    #endregion

    /// <summary>
    /// If no shell window is found for this view model, nothing happens.
    /// </summary>
    private void CloseWindow() => _shellLocator.FindShellWindow(this)?.Close();

    // Exports all the tabs
    private void ExportAllTabs() =>
        _container.Get<AllTabsExportService>().Export(Tabs);
}
