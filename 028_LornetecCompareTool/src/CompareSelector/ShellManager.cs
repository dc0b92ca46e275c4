/*
 * Routes requests to open comparison views, compare selectors, settings, direct-export and
 * departures tabs into shell windows, and closes those windows on request. Requests arrive as
 * public calls, as messenger messages registered in the constructor, or as keyboard shortcuts.
 * Each piece of UI work is marshalled through the dispatcher, and each new tab gets its own child
 * IoC scope, which is handed to its TabItemModel. The compareSelectorWindow field is the one
 * shared piece of mutable state; it tracks the standalone selector window between calls. Dispose
 * removes the keyboard registrations and the four messenger registrations made at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Shell;
using Lornetec.Culture;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.CompareSelector.DirectExportDialog;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareTool.SettingsUi.Settings;
using Lornetec.CompareTool.DeparturesViewer;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.Keyboard;
using Lornetec.CompareTool.Shell.Content;
using ElraVan.Hosting.Avalonia;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Disposable;
using log4net;
using Keys = System.Windows.Forms.Keys;
using SelectorTexts = Lornetec.Culture.CompareSelector;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Owns the keyboard registrations and messenger subscriptions it creates, so it must be disposed
/// to release them.
/// </summary>
public class ShellManager : IShellManager, IDisposable
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ShellManager));

    /// <summary>
    /// Created once per manager and reused as the id of every settings tab that OpenNewSettingsTab
    /// builds.
    /// </summary>
    private readonly TabId settingsTabId = new();
    private readonly IDispatcherWrapper dispatcher;
    private readonly IocContainer container;
    private readonly IDesktopSettingsProvider desktopSettingsProvider;
    private readonly IShellLocator shellLocator;
    private readonly ShellLauncher shellLauncher;
    private readonly WpfTabContentFactory tabContentFactory;
    private readonly IDialogService dialogs;
    /// <summary>
    /// Standalone selector window; set by OpenCompareSelectorWindow and cleared by that window's
    /// Closed handler, so null or not loaded means no such window is open.
    /// </summary>
    private CompareSelectorWindow compareSelectorWindow;
    /// <summary>
    /// Handles returned by the registry, kept only so that Dispose can release each one.
    /// </summary>
    private readonly IDisposable[] keyboardRegistrations;

    public ShellManager(
        IDispatcherWrapper dispatcher,
        IocContainer container,
        IDesktopSettingsProvider desktopSettingsProvider,
        IShellLocator shellLocator,
        ShellLauncher shellLauncher,
        KeyboardCommandRegistry keyboardRegistry,
        WpfTabContentFactory tabContentFactory,
        IDialogService dialogs)
    {
        this.dispatcher = dispatcher;
        this.container = container;
        this.desktopSettingsProvider = desktopSettingsProvider;
        this.shellLocator = shellLocator;
        this.shellLauncher = shellLauncher;
        this.tabContentFactory = tabContentFactory;
        this.dialogs = dialogs;

        // Shortcuts stay active from construction until Dispose.
        this.keyboardRegistrations = RegisterKeyboardCommands(keyboardRegistry);

        // Every subscription is keyed on this instance, and Dispose unregisters each of the four
        // message types again.
        WeakReferenceMessenger.Default.Register<OpenSettingsMessage>(this, (_, m) => OpenSettings(m.Value));
        // The returned task is discarded; CloseAllShellsOnRequestAsync catches and logs its own
        // exceptions, so a failure does not escape the messenger callback.
        WeakReferenceMessenger.Default.Register<CloseAllShellsMessage>(this, (_, _) => _ = CloseAllShellsOnRequestAsync());

        WeakReferenceMessenger.Default.Register<OpenCompareSelectorMessage>(this, (_, m) => OpenCompareSelector(m.Value));
        WeakReferenceMessenger.Default.Register<OpenCompareSelectorWindowMessage>(this, (_, m) => OpenCompareSelectorWindow(m.Value));
    }

    // Each handler acts on the active shell window at the time it is invoked.
    private IDisposable[] RegisterKeyboardCommands(KeyboardCommandRegistry reg) =>
    [
        // Open the Logs tab.
        reg.Register(new(Keys.L, true, false, true), () => dispatcher.Run(() => ActiveShell()?.OpenLogsTab())),
        // Tabs: new comparison tab, close the selected tab, restore the last closed tab, and the tab menu.
        reg.Register(new(Keys.T, true, false, false), () => dispatcher.Run(() => ActiveShell()?.AddNewComparisonTab())),
        reg.Register(new(Keys.W, true, false, false), () => dispatcher.Run(() => ActiveShellWindow()?.CloseSelectedTab())),
        reg.Register(new(Keys.T, true, false, true), () => dispatcher.Run(() => ActiveShellWindow()?.RestoreLastClosedTab())),
        reg.Register(new(Keys.A, true, false, true), () => dispatcher.Run(() => ActiveShellWindow()?.ShowTabMenu())),
        // Toggles the internal features setting.
        reg.Register(new(Keys.F11, true, true, true),
            () => dispatcher.Run(ToggleInternalFeatures)),
    ];

    /// <summary>
    /// Each press flips the current value, so two presses restore the starting state.
    /// </summary>
    private void ToggleInternalFeatures() =>
        desktopSettingsProvider.InternalFeaturesEnabled = !desktopSettingsProvider.InternalFeaturesEnabled;

    /// <summary>
    /// Returns null when no shell is active, so the shortcut handlers above do nothing in that
    /// case.
    /// </summary>
    private MainWindowViewModel ActiveShell() =>
        shellLocator.GetActiveShell() is { } active ? active.ViewModel : null;

    private IShellWindow ActiveShellWindow() =>
        shellLocator.GetActiveShell() is { } active ? active.Shell : null;

    /// <summary>
    /// The shell is chosen before the dispatcher block: the first open shell, or a newly launched
    /// one if none exists.
    /// </summary>
    public void OpenCompareView(IComparisonResult result, CompareWindowTempFilesSetBase tempFilesSet, ComparisonViewerConfig config, string[] selectOperationIds = null, ComparisonRunScope run = null)
    {
        MainWindowViewModel shellVM = OpenOrFindShellWindow();
        dispatcher.Run(() =>
        {
            // Reuse an open tab for this comparison, else open a new one.
            CompareWindowViewModel vm = shellVM.FindAndFocusComparisonTab(result.Ctx.Id)
                                        ?? shellVM.OpenNewComparison(result, tempFilesSet, config, run);

            // Make sure the window containing this tab is active.
            IShellWindow window = shellLocator.FindShellWindow(shellVM);
            // The window lookup can return null, and in that case activation is skipped.
            window?.Activate();

            // Select the requested operations in the comparison.
            if (selectOperationIds is not null && selectOperationIds.Length > 0)
            {
                // Selection is applied whether the tab was reused or newly opened; a null or empty
                // array leaves the current selection unchanged.
                vm.PushSelectChanges(selectOperationIds);
            }
        });
    }

    /// <summary>
    /// Opens a "Comparing..." tab in the first or a new shell and starts the progress step for the
    /// given launch settings in it.
    /// </summary>
    public void OpenComparisonFromSelectorContext(ComparisonLaunchSettings launchSettings, ComparisonInputFileContext inputContext, CompareDescriptor descriptor, TabId sourceTabId)
    {
        MainWindowViewModel shellVM = OpenOrFindShellWindow();
        dispatcher.Run(() =>
        {
            IShellWindow chosenWindow = shellLocator.FindShellWindow(shellVM);
            chosenWindow?.Activate();

            // The tab id and the progress objects are resolved from this one child scope, and the
            // scope is then handed to the tab.
            IocContainer comparisonScope = container.StartChildScope(new WizardIocModule());
            var comparisonTabId = comparisonScope.Resolve<TabId>();
            var progressVM = comparisonScope.Resolve<ComparisonProgress.ComparisonProgress>();
            var progressWizardStep = comparisonScope.Resolve<ComparisonProgress.ComparisonProgressWizardStepViewModel>();

            shellVM.Tabs.Add(new TabItemModel(comparisonTabId, "Comparing...", tabContentFactory.Create("Comparing...", progressVM), comparisonScope, "spinner"));
            // Last() is the tab added on the previous line, so the new progress tab becomes the
            // selected one.
            shellVM.SelectedTab = shellVM.Tabs.Last();

            // The progress step runs inside the new tab.
            progressWizardStep.StartExternal(comparisonTabId, launchSettings, inputContext, descriptor);
        });
    }

    /// <summary>
    /// Returns the session id of the selector that received the request, whether it was reused or
    /// newly created.
    /// </summary>
    public CompareSelectorSessionId OpenCompareSelector(IComparisonLauncherParams parameters = null, Action onScreen = null)
    {
        // Off the UI thread, the call re-enters itself through the dispatcher and passes back that
        // call's result.
        if (!dispatcher.CheckAccess())
            return dispatcher.Run(() => OpenCompareSelector(parameters, onScreen));

        // The selector is shown in its own window when configured so or when that window is already open.
        if (desktopSettingsProvider.UseCompareSelectorInWindow || CompareSelectorWindowIsOpen())
            return OpenCompareSelectorWindow(parameters, onScreen);

        // Assigned inside the dispatcher block and read after Run returns; it stays null when no
        // case below matches the classification.
        CompareSelectorSessionId selectorSessionId = null;
        dispatcher.Run(() =>
        {
            // Active or last-active shell, else the first open shell, else a new one.
            MainWindowViewModel vm = (shellLocator.GetActiveOrLastActiveShell()?.ViewModel)
                                     ?? OpenOrFindShellWindow();

            // Bring that window forward.
            IShellWindow window = shellLocator.FindShellWindow(vm);
            window?.Activate();

            // Every branch leaves vm.SelectedTab on the tab it used: it either selects that tab
            // itself or opens a new tab, which becomes selected.
            switch (SelectorRoutingPolicy.Classify(parameters))
            {
                case SendDisposition.FocusOnly:
                {
                    // FocusOnly ignores the parameters. It reuses the first selector tab in
                    // RecentTabs and opens an empty selector only when there is none.
                    TabItemModel existing = vm.RecentTabs.FirstOrDefault(t => t.IsCompareSelector);
                    if (existing is not null)
                    {
                        vm.SelectedTab = existing;
                        selectorSessionId = existing.Scope.Resolve<CompareSelectorViewModel>().CompareSelectorSessionId;
                    }
                    else
                    {
                        selectorSessionId = OpenNewCompareSelectorTab(vm);
                    }
                    break;
                }
                case SendDisposition.AutoRun:
                    selectorSessionId = OpenNewCompareSelectorTab(vm, parameters);
                    break;
                case SendDisposition.NewSurface:
                {
                    TabItemModel selected = vm.SelectedTab;
                    // The selected tab is reused only if all three checks pass. Each helper
                    // returns false when the view model cannot be resolved, so that case falls
                    // back to a new tab.
                    selectorSessionId = selected is not null
                                        && selected.IsCompareSelector
                                        && IsSingleLayoutSelector(selected)
                                        && IsEmptySelector(selected)
                                        ? SeedSingleLayoutSelector(selected, parameters)
                                        : OpenNewCompareSelectorTab(vm, parameters);
                    break;
                }
                case SendDisposition.MergeSideKnown:
                {
                    // With a known side, any selected single-layout selector qualifies; otherwise
                    // the most recent incomplete selector is used.
                    TabItemModel target = FindTabForMerge(vm, requireEmptySide: false);
                    selectorSessionId = target is not null
                        ? SeedSingleLayoutSelector(target, parameters)
                        : OpenNewCompareSelectorTab(vm, parameters);
                    break;
                }
                case SendDisposition.MergeSideless:
                {
                    // Without a known side, the selected tab must also have an empty side to
                    // receive the files.
                    TabItemModel target = FindTabForMerge(vm, requireEmptySide: true);
                    selectorSessionId = target is not null
                        ? SeedSingleLayoutSelector(target, parameters)
                        : OpenNewCompareSelectorTab(vm, parameters);
                    break;
                }
            }

            // Run after the switch, so the callback waits on the content of the tab the chosen
            // branch left selected.
            if (onScreen is not null)
                WhenSelectorOnScreen(vm.SelectedTab?.Content, onScreen);
        });

        return selectorSessionId;
    }

    /// <summary>Runs <paramref name="onScreen"/> once the selector host is visible/loaded.</summary>
    internal static void WhenSelectorOnScreen(INativeTabContent selector, Action onScreen)
    {
        // Content that is not WPF, null included, runs the action at once.
        if (selector is WpfTabContent wpfTab)
            wpfTab.WhenOnScreen(onScreen);
        else
            onScreen();
    }

    public void OpenSettings(SettingsTab? initialTab = null)
    {
        dispatcher.Run(() =>
        {
            // Use the shell that already holds a settings tab, else the active shell, else the first
            // one; a new shell is opened only when none exists.
            var shells = shellLocator.EnumerateShells().ToList();
            IShellWindow openedWindow = null;
            // With no shell open, one is launched; if its window cannot be found, the request is
            // dropped.
            if (shells.Count == 0)
            {
                MainWindowViewModel openedShell = OpenNewShellWindow();
                openedWindow = shellLocator.FindShellWindow(openedShell);
                if (openedWindow is null)
                    return;
                shells.Add((openedWindow, openedShell));
            }

            (IShellWindow window, MainWindowViewModel vm) = FindShellWithSettingsTab(shells) ?? shellLocator.GetActiveShell() ?? shells[0];
            TabItemModel tab = null;

            // tab stays null whenever the guarded action does not finish assigning it.
            BrowserTabGuard.Run(() => tab = FindOrCreateSettingsTab(vm), dialogs);

            if (tab is null)
            {
                // openedWindow is non-null only when this call launched the shell, so only a shell
                // opened just for settings is closed again; existing shells are left as they are.
                openedWindow?.Close();
            }
            else
            {
                vm.SelectedTab = tab;
                window.Activate();

                // Preselect the section the caller asked for.
                if (initialTab is { } requested)
                    container.Get<SettingsViewModelFactory>().GetOrCreate().RequestNavigation(requested.ToSectionId());
            }
        });
    }

    // Closes the compare selector window if it hosts this selector; otherwise closes the first
    // shell tab, across all open shells, that hosts it.
    public void CloseCurrentCompareSelectorHost(CompareSelectorViewModel selectorVm)
    {
        // A null view model can match nothing, so the call returns at once.
        if (selectorVm is null) return;
        dispatcher.Run(() =>
        {
            // A match is either the same instance or the same session id; the standalone window is
            // checked before any shell tab.
            if (compareSelectorWindow is { IsLoaded: true } &&
                (ReferenceEquals(compareSelectorWindow.ViewModel, selectorVm) ||
                 compareSelectorWindow.ViewModel.CompareSelectorSessionId == selectorVm.CompareSelectorSessionId))
            {
                compareSelectorWindow.Close();
                return;
            }

            foreach ((_, MainWindowViewModel shell) in shellLocator.EnumerateShells())
            {
                foreach (TabItemModel t in shell.Tabs.Where(t => t.IsCompareSelector))
                {
                    CompareSelectorViewModel vm = null;
                    // Tabs whose scope cannot resolve a selector are skipped, so one broken tab
                    // does not stop the search.
                    try { vm = t.Scope.Resolve<CompareSelectorViewModel>(); }
                    catch { }

                    if (vm is not null &&
                        (ReferenceEquals(vm, selectorVm) || vm.CompareSelectorSessionId == selectorVm.CompareSelectorSessionId))
                    {
                        // The tab is closed by sending a message with its id rather than by
                        // removing it here.
                        WeakReferenceMessenger.Default.Send(new CloseTabMessage(t.Id));
                        return;
                    }
                }
            }
        });
    }

    // Performs the remembered export choice if there is one; otherwise opens a tab with the
    // direct export step.
    public void OpenDirectExportTab(DirectExportPostProcessorResult configuration, PreprocessedComparisonContext preprocessedContext, bool rememberedChoiceAlreadyResolved = false)
    {
        // When the caller passes true, the && skips the lookup. Otherwise the dispatcher's boolean
        // result decides whether a remembered choice was already carried out and the tab is not
        // needed.
        if (!rememberedChoiceAlreadyResolved &&
            dispatcher.Run(() => container.Get<DirectExportQuickAction>()
                .TryPerformRememberedChoice(configuration, preprocessedContext, "external")))
            return;
        MainWindowViewModel shellVM = OpenOrFindShellWindow();
        dispatcher.Run(() =>
        {
            IShellWindow window = shellLocator.FindShellWindow(shellVM);
            window?.Activate();
            IocContainer comparisonScope = container.StartChildScope(new WizardIocModule());
            TabId directExportTabId = comparisonScope.Resolve<TabId>();
            var directExportStep = comparisonScope.Resolve<DirectExportStep>();
            var directExportVm = comparisonScope.Resolve<DirectExportStepViewModel>();
            // The tab title is the track-changes output file name resolved from the preprocessed
            // context.
            string directExportTitle = ExportFileNameExtensions.ResolveTrackChangesOutputFileName(preprocessedContext, null, false).ToString();
            shellVM.Tabs.Add(new TabItemModel(
                directExportTabId,
                directExportTitle,
                tabContentFactory.Create(directExportTitle, directExportStep),
                comparisonScope,
                ""));
            shellVM.SelectedTab = shellVM.Tabs.Last();
            // Started only after the tab has been added and selected.
            directExportVm.StartExternal(configuration, preprocessedContext);
        });
    }

    public void OpenDeparturesTab(string jsonFilePath, DeparturesViewerCallbacks callbacks, object nextSteps = default, object profiles = default)
    {
        dispatcher.Run(() =>
        {
            // Prefer the active shell; fall back to the active or last-active one.
            MainWindowViewModel shellVm = ActiveShell()
                ?? shellLocator.GetActiveOrLastActiveShell()?.ViewModel;

            // Both lookups failed, so there is no shell to receive the tab.
            if (shellVm is null)
            {
                // Report that the table could not be shown instead of dropping it silently.
                Logger.Error("OpenDeparturesTab: no shell window available; departures data not pushed");
                NotifyDeparturesRerunFailed("no window was available to show the table");
                return;
            }

            shellVm.OpenDeparturesTab(jsonFilePath, callbacks, nextSteps, profiles);
        });
    }

    // True when some open shell window currently hosts a Departures tab.
    public bool IsDeparturesTabOpen() => dispatcher.Run(() =>
        shellLocator.EnumerateShells().Any(shell => shell.ViewModel.HasDeparturesTab()));

    // Reports a failed departures re-run; every shell is offered the message until one accepts it.
    public void NotifyDeparturesRerunFailed(string reason)
    {
        // The warning is logged even when no shell accepts the message.
        Logger.Warn($"Departures re-run failed: {reason}");
        dispatcher.Run(() =>
        {
            foreach ((_, MainWindowViewModel vm) in shellLocator.EnumerateShells())
            {
                // The first shell that accepts the message stops the loop; the remaining shells
                // are not offered it.
                if (vm.TryNotifyDeparturesRerunFailed(reason))
                    return;
            }
        });
    }

    /// <summary>
    /// The field is read on the dispatcher; the value is read after Run returns.
    /// </summary>
    private bool CompareSelectorWindowIsOpen()
    {
        var open = false;
        dispatcher.Run(() => open = compareSelectorWindow is { IsLoaded: true });
        return open;
    }

    private CompareSelectorSessionId OpenCompareSelectorWindow(IComparisonLauncherParams parameters, Action onScreen = null)
    {
        // Both branches below overwrite this value with the session id of the window's view model.
        CompareSelectorSessionId compareSelectorSessionId = CompareSelectorSessionId.Create();
        dispatcher.Run(() =>
        {
            // A closed window stays referenced until its Closed handler clears the field, so
            // IsLoaded is checked as well as null.
            if (compareSelectorWindow is null || !compareSelectorWindow.IsLoaded)
            {
                IocContainer child = container.StartChildScope(new WizardIocModule());
                compareSelectorWindow = child.Resolve<CompareSelectorWindow>();
                // On close, the field is cleared and the child scope disposed, so the next call
                // builds a fresh window in a fresh scope.
                compareSelectorWindow.Closed += (_, _) =>
                {
                    compareSelectorWindow = null;
                    child?.Dispose();
                };

                CompareSelectorViewModel vm = compareSelectorWindow.ViewModel;
                // Marks the selector as hosted in its own window rather than in a shell tab.
                vm.IsInTabHost = false;
                compareSelectorSessionId = vm.CompareSelectorSessionId;

                if (onScreen is not null)
                {
                    // Fires once the dialog has actually rendered (window on screen).
                    compareSelectorWindow.ContentRendered += (_, _) => onScreen();
                }
                compareSelectorWindow.Show();
                if (parameters is not null)
                    WhenSelectorOnScreen(compareSelectorWindow, () => vm.TryToLoadFromLaunchParams(parameters, FileSelectionSource.LaunchParams));
            }
            else
            {
                // For the open window, the view model is taken from DataContext.
                CompareSelectorViewModel vm = (CompareSelectorViewModel)compareSelectorWindow.DataContext;
                vm.IsInTabHost = false;
                compareSelectorSessionId = vm.CompareSelectorSessionId;

                // The window is restored if minimized, then activated, focused and brought to
                // front.
                BringWindowToFront(compareSelectorWindow);
                // The open window is already on screen; run the caller's post-show step now.
                onScreen?.Invoke();
                if (parameters is not null)
                    WhenSelectorOnScreen(compareSelectorWindow, () => vm.TryToLoadFromLaunchParams(parameters, FileSelectionSource.LaunchParams));
            }
        });
        return compareSelectorSessionId;
    }

    /// <summary>
    /// Builds a selector tab in a new child scope and selects it. The wizard is the tab content,
    /// while loading the parameters waits on the selector resolved from the same scope.
    /// </summary>
    private CompareSelectorSessionId OpenNewCompareSelectorTab(MainWindowViewModel vm, IComparisonLauncherParams parameters = null)
    {
        IocContainer comparisonScope = container.StartChildScope(new WizardIocModule());
        CompareWizard compareWizard = comparisonScope.Resolve<CompareWizard>();
        CompareSelector compareSelector = comparisonScope.Resolve<CompareSelector>();
        TabId compareSelectorTabId = comparisonScope.Resolve<TabId>();
        CompareSelectorViewModel selectorVm = comparisonScope.Resolve<CompareSelectorViewModel>();
        CompareSelectorSessionId compareSelectorSessionId = selectorVm.CompareSelectorSessionId;
        // Launch parameters are loaded once the selector is on screen.
        vm.Tabs.Add(new TabItemModel(compareSelectorTabId, SelectorTexts.Title_Normal, tabContentFactory.Create(SelectorTexts.Title_Normal, compareWizard), comparisonScope, ""));
        vm.SelectedTab = vm.Tabs.Last();
        if (parameters is not null)
            WhenSelectorOnScreen(compareSelector, () => selectorVm.TryToLoadFromLaunchParams(parameters, FileSelectionSource.LaunchParams));
        return compareSelectorSessionId;
    }

    private static CompareSelectorViewModel ResolveSelectorVm(TabItemModel tab)
    {
        // On failure, the error is logged at debug level and null is returned; the four checks
        // below then treat that as false.
        try { return tab.Scope.Resolve<CompareSelectorViewModel>(); }
        catch (Exception ex) { Logger.Debug("ResolveSelectorVm: could not resolve selector for tab", ex); return null; }
    }

    private static bool IsIncompleteSelector(TabItemModel tab) => ResolveSelectorVm(tab)?.IsIncomplete ?? false;

    private static bool IsEmptySelector(TabItemModel tab) => ResolveSelectorVm(tab)?.IsEmpty ?? false;

    private static bool IsSingleLayoutSelector(TabItemModel tab) => ResolveSelectorVm(tab)?.IsSingleLayout ?? false;

    private static bool HasEmptySide(TabItemModel tab) => ResolveSelectorVm(tab)?.HasEmptySide ?? false;

    /// <summary>
    /// Loads the parameters into an existing selector tab only when its content is WpfTabContent;
    /// otherwise it returns the session id without loading anything.
    /// </summary>
    private static CompareSelectorSessionId SeedSingleLayoutSelector(TabItemModel tab, IComparisonLauncherParams parameters)
    {
        CompareSelectorViewModel selectorVm = tab.Scope.Resolve<CompareSelectorViewModel>();
        if (tab.Content is WpfTabContent content)
            WhenSelectorOnScreen(content.Element, () => selectorVm.TryToLoadFromLaunchParams(parameters, FileSelectionSource.LaunchParams));
        return selectorVm.CompareSelectorSessionId;
    }

    /// <summary>
    /// Runs the action at once if the element is loaded. Otherwise a Loaded handler removes itself
    /// before running the action, so the action runs exactly once.
    /// </summary>
    private static void WhenSelectorOnScreen(FrameworkElement selector, Action action)
    {
        if (selector.IsLoaded) action();
        else selector.Loaded += OnLoadedOnce;

        void OnLoadedOnce(object s, RoutedEventArgs e)
        {
            selector.Loaded -= OnLoadedOnce;
            action();
        }
    }

    // Prefers the selected single-layout selector tab (with an empty side when required); else the
    // most recent incomplete selector tab, which then gets selected.
    private static TabItemModel FindTabForMerge(MainWindowViewModel vm, bool requireEmptySide)
    {
        TabItemModel selected = vm.SelectedTab;
        if (selected is not null && selected.IsCompareSelector && IsSingleLayoutSelector(selected)
            && (!requireEmptySide || HasEmptySide(selected)))
            return selected;

        // FirstOrDefault over RecentTabs takes the first incomplete selector in that sequence.
        TabItemModel incomplete = vm.RecentTabs.FirstOrDefault(t => t.IsCompareSelector && IsIncompleteSelector(t));
        if (incomplete is not null)
            vm.SelectedTab = incomplete;
        // Null tells the caller to open a new selector tab instead.
        return incomplete;
    }

    // First open shell, else a new one.
    private MainWindowViewModel OpenOrFindShellWindow()
    {
        MainWindowViewModel shell = null;
        // The first shell in enumeration order is used, not the active one; a new shell is
        // launched only when none exists.
        dispatcher.Run(() => shell = shellLocator.EnumerateShells().Select(s => s.ViewModel).FirstOrDefault() ?? OpenNewShellWindow());
        return shell;
    }

    private static void BringWindowToFront(Window window)
    {
        // A minimized window is restored first so that the activation below brings it into view.
        if (window.WindowState == WindowState.Minimized)
            window.WindowState = WindowState.Normal;
        window.Activate();
        window.Focus();
        // Runs after the immediate Activate and Focus calls, in the deferred way its name states.
        WpfExtensions.BringToFrontDeferred(window);
    }

    /// <summary>
    /// Returns the first shell with a settings tab, or null so the caller's ?? chain can move on to
    /// the active shell.
    /// </summary>
    private static (IShellWindow, MainWindowViewModel)? FindShellWithSettingsTab(IEnumerable<(IShellWindow, MainWindowViewModel)> shells)
    {
        foreach ((IShellWindow window, MainWindowViewModel vm) in shells)
        {
            if (vm.Tabs.Any(t => t.Content is SettingsTabContent))
                return (window, vm);
        }
        return null;
    }

    private TabItemModel FindOrCreateSettingsTab(MainWindowViewModel vm) =>
        vm.Tabs.FirstOrDefault(t => t.Content is SettingsTabContent)
        ?? OpenNewSettingsTab(vm);

    /// <summary>
    /// The child scope belongs to the new tab. If resolving the factory or building the tab throws,
    /// the scope is disposed and the exception rethrown.
    /// </summary>
    private TabItemModel OpenNewSettingsTab(MainWindowViewModel vm)
    {
        IocContainer child = container.StartChildScope();
        TabItemModel tab;
        try
        {
            SettingsViewModelFactory factory = child.Resolve<SettingsViewModelFactory>();
            tab = new TabItemModel(settingsTabId, SelectorTexts.Settings, new SettingsTabContent(factory.GetOrCreate()), child, SelectorTexts.Settings);
        }
        catch
        {
            child.Dispose();
            throw;
        }
        // Added outside the try, so the scope is disposed only when construction fails.
        vm.Tabs.Add(tab);
        return tab;
    }

    private MainWindowViewModel OpenNewShellWindow() => dispatcher.Run(() => shellLauncher.Launch().ViewModel);

    // Closes every open shell window and reports whether all of them closed. A close that throws
    // is logged and counted as refused.
    public async Task<bool> CloseAllShellsAsync()
    {
        // Close tasks are started on the dispatcher but awaited outside it.
        List<Task<bool>> closes = [];
        dispatcher.Run(() =>
        {
            foreach ((IShellWindow window, _) in shellLocator.EnumerateShells())
            {
                try
                {
                    closes.Add(window.CloseAsync());
                }
                catch (Exception ex)
                {
                    Logger.Error("Closing a shell window threw", ex);
                    // A window whose CloseAsync throws counts as a refusal rather than ending the
                    // loop.
                    closes.Add(Task.FromResult(false));
                }
            }
        });

        // All is true for an empty list, so no open shells yields true; with three windows of
        // which one returns false, the result is false.
        return (await Task.WhenAll(closes)).All(closed => closed);
    }

    private async Task CloseAllShellsOnRequestAsync()
    {
        try
        {
            // False means at least one window stayed open; that is logged as information only.
            if (!await CloseAllShellsAsync())
                Logger.Info("Close-all-shells: a window did not close; the application stays open");
        }
        catch (Exception ex)
        {
            Logger.Error("Closing every shell window threw", ex);
        }
    }

    public void Dispose()
    {
        // Unregisters the same four message types the constructor registered, after releasing
        // every keyboard registration.
        GC.SuppressFinalize(this);

        foreach (var registration in this.keyboardRegistrations)
            registration.Dispose();

        var messenger = WeakReferenceMessenger.Default;
        messenger.Unregister<OpenSettingsMessage>(this);
        messenger.Unregister<CloseAllShellsMessage>(this);
        messenger.Unregister<OpenCompareSelectorMessage>(this);
        messenger.Unregister<OpenCompareSelectorWindowMessage>(this);
    }
}
