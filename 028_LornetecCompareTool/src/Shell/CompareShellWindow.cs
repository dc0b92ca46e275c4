/*
 * Builds the application's main window in code with Avalonia and binds it to a per-window view
 * model. A custom title bar holds the tab strip, toolbar and caption buttons, and sits above a
 * host that shows each tab's native content. Much of the code moves keyboard focus and key events
 * across the line between Avalonia and the native child windows. A Win32 hook and the menu-closed
 * events feed ShellPopupFocus, and the key handlers forward keys to the selected tab's web frame
 * host, pairing each down with its up through three per-key collections. Size, position and
 * scaling changes update a responsive size class at once and, through a 250 ms debounce,
 * reposition the content hosts and save the geometry. Closing runs in two passes: the first
 * Closing is cancelled while content is parked, the window hidden and the tabs disposed, then
 * Close is called again and ShellCloseSequence decides that pass; Closed unhooks everything and
 * completes any pending CloseAsync task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.Keyboard;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.CompareTool.ComparisonDisplay;
using ElraVan.Hosting.Avalonia;
using Lornetec.Tabs.Avalonia;
using Lornetec.Tabs.Avalonia.Controls;
using Lornetec.Tabs.Avalonia.Menu;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.WebFrame;
using log4net;
using KeyEventType = CefSharp.KeyEventType;

namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// The Avalonia compare shell: the application's main Window.
    /// </summary>
    internal sealed class CompareShellWindow : Window, IShellWindow
    {
        /// <summary>
        /// One logger for every instance; it is also passed to CefContentHost.ForwardKey and
        /// wrapped into the content host's log callbacks.
        /// </summary>
        private static readonly ILog sLog = LogManager.GetLogger(typeof(CompareShellWindow));

        private readonly MainWindowViewModel mViewModel;
        private readonly TabsControl m_tabs;
        private readonly KeyboardCommandRegistry mKeyboardCommands;
        private readonly ShellWindowRegistry mShellWindows;
        private readonly IShellRecentlyClosedTabs mRecentlyClosed;
        private readonly NativeContentStore mNativeContent;
        private readonly ShellChromeMenus mChromeMenus;
        private readonly NativeTabContentHost mContentHost;
        private readonly Border mDragArea;
        private readonly Grid mChromeGrid;
        private readonly Button mMaximizeButton;
        private readonly Control mWindowFrame;
        /// <summary>
        /// Restarted on every size or position change, so its Tick fires only once the window has
        /// been still for 250 ms.
        /// </summary>
        private readonly DispatcherTimer mLayoutDebounce;
        /// <summary>
        /// Random per instance; the first six hex digits form TelemetryWindowName.
        /// </summary>
        private readonly Guid mInstanceId = Guid.NewGuid();
        private readonly ShellWindowTelemetry mTelemetry;
        /// <summary>
        /// Keys whose last bubbling KeyUp arrived already handled; Window_PreviewKeyUp removes the
        /// entry and, when it was there, does not offer the key to the host's key handler.
        /// </summary>
        private readonly HashSet<Key> mCefKeyNavigationHandled = new();
        /// <summary>
        /// For each key whose KeyDown reached a web frame host, that host, so the matching KeyUp
        /// can tell whether it went to the same one.
        /// </summary>
        private readonly Dictionary<Key, IWebFrameHost> mCefKeyPressRouted = new();
        /// <summary>
        /// Keys whose last KeyDown came from inside a TextBox; their KeyUp is not forwarded to
        /// native content.
        /// </summary>
        private readonly HashSet<Key> mCefKeySwallowedKeyUp = new();
        private readonly ShellPopupFocus mPopupFocus;
        /// <summary>
        /// Starts at Large, so the first chrome height and maximum tab width use the Large values
        /// until a size change reclassifies the window.
        /// </summary>
        private Responsive.Responsive.SizeClass mSizeClass = Responsive.Responsive.SizeClass.Large;
        /// <summary>
        /// Set as the constructor's last step; OnPropertyChanged ignores WindowState changes until
        /// then, because the controls it touches are assigned only in the constructor body.
        /// </summary>
        private bool mLayoutDebounceHooked;
        /// <summary>
        /// Set once the first close pass has disposed the tabs; passed to ShellCloseSequence.Next
        /// on the following Closing.
        /// </summary>
        private bool mClosingConfirmed;
        /// <summary>
        /// True while the first close pass is running; reset if parking or hiding fails so a later
        /// close starts over.
        /// </summary>
        private bool mParkingOnClose;
        /// <summary>
        /// True while the tab strip reports that the whole window is being dragged; passed to
        /// ShellGeometry.ShouldPersist.
        /// </summary>
        private bool mMovingWindow;
        /// <summary>
        /// Whether this window was active when the close began, read before Hide; Window_Closed
        /// uses it to decide whether to activate another shell window.
        /// </summary>
        private bool mActivatedForClose;
        /// <summary>
        /// Created by CloseAsync; completed with false when a close is vetoed or abandoned and with
        /// true in Window_Closed.
        /// </summary>
        private TaskCompletionSource<bool>? mCloseResult;
        /// <summary>
        /// Set in Window_Closed; the posted and timed callbacks check it and do nothing once the
        /// window is gone.
        /// </summary>
        private bool mDisposed;

        /// <summary>
        /// Builds the window's visual tree in code: the title bar (drag area, tab strip, toolbar
        /// and caption buttons) above the native content host, inside a thin frame.
        /// </summary>
        /// <param name="createRestorer">
        /// Builds the tab restorer over this window's own view model (both are created anew per
        /// window), so restored tabs open in this window.
        /// </param>
        public CompareShellWindow(
            MainWindowViewModel viewModel,
            KeyboardCommandRegistry keyboardCommands,
            ShellWindowRegistry shellWindows,
            IShellRecentlyClosedTabs recentlyClosed,
            NativeContentStore nativeContent,
            ITabWindowFactory windowFactory,
            Func<MainWindowViewModel, ShellTabRestorer> createRestorer)
        {
            mViewModel = viewModel;
            mKeyboardCommands = keyboardCommands;
            mShellWindows = shellWindows;
            mRecentlyClosed = recentlyClosed;
            mNativeContent = nativeContent;
            mPopupFocus = new ShellPopupFocus();
            mTelemetry = new ShellWindowTelemetry(this, TelemetryWindowName);

            // Set before the Title binding so that "WindowTitle" resolves against the view model.
            DataContext = mViewModel;
            this.Bind(TitleProperty, new Binding("WindowTitle"));
            Icon = ShellWindowIcon.Current;
            MinWidth = WindowGeometryHelper.MinWindowWidthDiu;
            MinHeight = WindowGeometryHelper.MinWindowHeightDiu;

            // The window draws its own title bar and caption buttons.
            ExtendClientAreaToDecorationsHint = true;
            // With no system chrome, dragging, maximizing and the caption buttons are all handled
            // by the title bar built in CreateTitleBar.
            ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
            ExtendClientAreaTitleBarHeightHint = -1;

            ShellTheme.Apply(Styles);
            ShellTheme.ApplyTabMenuButton(Resources);
            // Seeds the chrome height for the starting size class; UpdateSizeClass replaces this
            // resource whenever the class changes.
            Resources["ShellChromeHeight"] = ChromeHeightFor(mSizeClass);

            // The tab strip has to exist first: the title bar, the chrome menus and the content
            // host all reference m_tabs.
            m_tabs = CreateTabs(windowFactory, createRestorer(mViewModel));

            mDragArea = new Border { Background = Brushes.Transparent };

            // Created before the title bar, which places it in the toolbar, and kept in a field so
            // OnChromeWindowStateChanged can swap its icon and name.
            mMaximizeButton = CreateCaptionButton(ToolbarIcon.Maximize, "Maximize", MaximizeButton_Click);

            // Built before CreateTitleBar, which hooks its OnTitleBarContextRequested; the window
            // operations are handed over as delegates.
            mChromeMenus = new ShellChromeMenus(
                m_tabs,
                mViewModel,
                mRecentlyClosed,
                Styles,
                new ShellWindowActions(GetWindowState, Minimize, ToggleMaximized, Close));

            Grid titleBar = CreateTitleBar();
            // Tunnelling with handledEventsToo, so Chrome_PointerPressed sees every press on the
            // title bar before the tab strip or a button can handle it.
            titleBar.AddHandler(InputElement.PointerPressedEvent, Chrome_PointerPressed, RoutingStrategies.Tunnel, true);

            // Bound to the tab strip's items and selection, so it must follow CreateTabs.
            mContentHost = CreateContentHost();

            // The title bar row sizes to its content and the content host takes the rest of the
            // height.
            mChromeGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
            Grid.SetRow(titleBar, 0);
            Grid.SetRow(mContentHost, 1);
            mChromeGrid.Children.Add(titleBar);
            mChromeGrid.Children.Add(mContentHost);

            // The frame lies over the whole window and takes no input.
            mWindowFrame = new Border
            {
                BorderBrush = ShellTheme.Light,
                BorderThickness = new Thickness(1),
                IsHitTestVisible = false
            };

            // A Panel overlays its children, and the frame is added last so it draws above the
            // chrome grid.
            var root = new Panel();
            root.Children.Add(mChromeGrid);
            root.Children.Add(mWindowFrame);
            Content = root;

            // Applies the insets and maximize icon for the starting state, since OnPropertyChanged
            // ignores state changes raised before the constructor finishes.
            OnChromeWindowStateChanged(WindowState);

            // A method group, not a value, so the view model can ask for the current pixel size at
            // any time; Window_Closed clears it.
            mViewModel.ContentAreaSize = ContentAreaSizeInPixels;

            RegisterKeyboardCommands();

            // KeyDown feeds the forwarding to native content; KeyUp is seen twice, bubbling with
            // handledEventsToo to record whether it was handled, and tunnelling to forward it.
            KeyDown += Window_KeyDown;
            AddHandler(KeyUpEvent, Window_KeyUp, RoutingStrategies.Bubble, true);
            AddHandler(KeyUpEvent, Window_PreviewKeyUp, RoutingStrategies.Tunnel);

            m_tabs.TabMenuClosed += TabsMenu_Closed;
            mChromeMenus.MenuClosed += TabsMenu_Closed;

            // The hook is removed in the ParkAndClose step of OnClosing.
            Win32Properties.AddWndProcHookCallback(this, PopupArmHook);

            mLayoutDebounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            mLayoutDebounce.Tick += Window_LayoutDebounce;
            // Position and size changes share one handler, so both reclassify the size and restart
            // the debounce.
            PositionChanged += Window_SizeChanged;
            SizeChanged += Window_SizeChanged;
            ScalingChanged += Window_ScalingChanged;

            // Registration with ShellWindowRegistry waits until the window has opened.
            Opened += OnTabWindowOpened;
            Closing += OnClosing;
            Closed += Window_Closed;

            // From here on OnPropertyChanged reacts to WindowState changes.
            mLayoutDebounceHooked = true;
        }

        public TabsControl Tabs => m_tabs;

        public MainWindowViewModel ViewModel => mViewModel;

        /// <summary>
        /// Zero when the platform handle is not available.
        /// </summary>
        public IntPtr Hwnd => TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;

        /// <summary>
        /// See <see cref="IShellWindow.TelemetryWindowName"/>.
        /// </summary>
        public string TelemetryWindowName =>
            $"MainWindow#{mInstanceId.ToString("N", System.Globalization.CultureInfo.InvariantCulture).Substring(0, 6)}";

        bool IShellWindow.IsActive => IsActive;

        event EventHandler IShellWindow.Activated
        {
            add => Activated += value;
            remove => Activated -= value;
        }

        /// <summary>
        /// The window was opened with a remembered size and position.
        /// </summary>
        internal void MarkGeometryRestored() => mTelemetry.RestoredFromSavedGeometry = true;

        /// <summary>
        /// Marks this window as <see cref="ShellWindowRegistry.PrimaryShell"/>.
        /// </summary>
        internal void MarkPrimaryShell() => mShellWindows.MarkPrimary(this);


        /// <summary>
        /// A minimized window is restored before activation, and the native handle is also brought
        /// to the front when the window has one.
        /// </summary>
        void IShellWindow.Activate()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Activate();

            if (Hwnd != IntPtr.Zero)
            {
                WpfExtensions.BringWindowHandleToFront(Hwnd);
            }
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        /// <returns>
        /// Whether the user went ahead and closed; see <see cref="IShellWindow.CloseAsync"/>.
        /// </returns>
        Task<bool> IShellWindow.CloseAsync()
        {
            // A source left over from an earlier, already finished close is
            // replaced rather than reused.
            if (mCloseResult is null || mCloseResult.Task.IsCompleted)
            {
                // Continuations run asynchronously, so an awaiting caller does not resume inside
                // the close handlers. A second call while a close is pending gets the same task.
                mCloseResult = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            // The task completes in OnClosing with false or in Window_Closed with true; because
            // OnClosing awaits tab disposal, Close can return before either happens.
            Close();

            return mCloseResult.Task;
        }

        void IShellWindow.Close()
        {
            Close();
        }

        public void CloseSelectedTab()
        {
            // Does nothing when no tab is selected; otherwise closes through the tab strip's
            // CloseCommand, as a middle click on a tab does.
            object selected = m_tabs.SelectedItem;

            if (selected != null)
            {
                m_tabs.CloseCommand.Execute(selected);
            }
        }

        public bool RestoreLastClosedTab()
        {
            return m_tabs.RestoreLastClosedTab();
        }

        public void ShowTabMenu()
        {
            // Focus is taken from the native child now and again in the deferred call, which runs
            // once the queued input has been processed.
            ShellChrome.TakeFocusFromNativeChild(this);

            Dispatcher.UIThread.Post(ShowTabMenuDeferred, DispatcherPriority.Input);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (!mLayoutDebounceHooked || change.Property != WindowStateProperty)
            {
                return;
            }

            // NewValue is a WindowState because the early return above lets only
            // WindowStateProperty through.
            var state = (WindowState)change.NewValue!;

            OnChromeWindowStateChanged(state);

            mTelemetry.ReportWindowState(state);

            // Saving here covers maximizing and restoring, which may not be followed by a
            // debounced save.
            SaveGeometryIfSettled();

            // The hosts settle once more after the state change has been applied.
            Dispatcher.UIThread.Post(OnStateSettled, DispatcherPriority.Background);
        }

        private TabsControl CreateTabs(ITabWindowFactory windowFactory, ShellTabRestorer restorer)
        {
            // The header template is recycled, so one header control can show different tabs over
            // time; the bindings inside it follow its DataContext.
            var tabs = new TabsControl
            {
                Partition = "LornetecTabs",
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Left,
                WindowFactory = windowFactory,
                HeaderTemplate = new FuncDataTemplate<TabItemModel>((_, _) => BuildTabHeaderTemplate(), true),
                ShowTabMenuButton = true,
                TabMenuInfoProvider = ShellTabMenuInfoProvider.Instance,
                MenuStrings = new TabMenuStrings(
                    Culture.Shared.TabMenu_OpenTabs,
                    Culture.Shared.TabMenu_RecentlyClosed,
                    Culture.Shared.TabMenu_NoOpenTabs,
                    Culture.Shared.TabMenu_NoOpenTabsMatch,
                    Culture.Shared.TabMenu_NoRecentlyClosedTabs,
                    Culture.Shared.TabMenu_NoRecentlyClosedTabsMatch,
                    Culture.Shared.TabMenu_SearchWatermark,
                    Culture.Shared.TabMenu_AllTabsTooltip),
                RelativeTimeFormatter = ShellRelativeTime.Format,
                RecentlyClosed = mRecentlyClosed,
                RestoringClosedItemCallback = restorer.Restore,
                MenuFooterCommand = mViewModel.ExportAllTabsCommand,
                MenuFooterHeader = Culture.Shared.TabBar_ExportAllTabs,
                MenuFooterAutomationName = "Export All Tabs"
            };

            AutomationProperties.SetAutomationId(tabs, "TabablzControl");

            // Added to the window's Styles: it targets the add button inside the tab strip's
            // template, giving it an automation name and tooltip.
            Styles.Add(new Style(x => x.OfType<TabsControl>().Template().OfType<Button>().Name("PART_AddButton"))
            {
                Setters =
                {
                    new Setter(AutomationProperties.NameProperty, "New Comparison"),
                    new Setter(ToolTip.TipProperty, Culture.CompareSelector.Title_Normal)
                }
            });

            AutomationProperties.SetAccessibilityView(tabs, AccessibilityView.Control);

            // These bindings resolve against the view model through DataContext; SelectedTab is
            // two-way so the strip's selection and the view model stay in step.
            tabs.Bind(TabsControl.ItemsSourceProperty, new Binding("Tabs"));
            tabs.Bind(TabsControl.SelectedItemProperty, new Binding("SelectedTab") { Mode = BindingMode.TwoWay });
            tabs.Bind(TabsControl.ShowAddButtonProperty, new Binding("ShowAddComparisonButton"));
            tabs.Bind(TabsControl.AddCommandProperty, new Binding("AddNewComparisonCommand"));

            // Each tab container exposes its item's TabIndex, SelectionStatus and Header as
            // automation id, status and name.
            tabs.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
            {
                Setters =
                {
                    new Setter(AutomationProperties.AutomationIdProperty, new Binding("TabIndex")),
                    new Setter(AutomationProperties.ItemStatusProperty, new Binding("SelectionStatus")),
                    new Setter(AutomationProperties.NameProperty, new Binding("Header"))
                }
            });

            tabs.ClosingItemCallback = Tabs_ClosingItem;
            // Tunnelling, so middle and right presses are seen before the tab strip acts on them.
            tabs.AddHandler(InputElement.PointerPressedEvent, Tabs_PointerPressed, RoutingStrategies.Tunnel);
            tabs.DragStateChanged += Tabs_DragStateChanged;
            // Maximum width follows the size class (232, 272 or 312); the minimum stays 110 at
            // every size.
            tabs.MaxTabWidth = TabWidthFor(mSizeClass);
            tabs.MinTabWidth = 110;

            return tabs;
        }

        /// <summary>
        /// A tab's header: its icon, its title and the in-place rename box.
        /// </summary>
        private static Control BuildTabHeaderTemplate()
        {
            // The icon sits in column 0; title and editor share column 1.
            ContentControl icon = CreateTabIcon(new Thickness(10, 0, 4, 7));

            var title = new TextBlock
            {
                FontSize = 16,
                Margin = new Thickness(2, 0, 0, 6),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,

                [!TextBlock.TextProperty] = new Binding("Header"),
                [!AutomationProperties.NameProperty] = new Binding("Header"),
                [!ToolTip.TipProperty] = new Binding("Header")
            };

            // The title hides while renaming and the editor's two-way IsEditing binding follows
            // the same flag, so the column shows one or the other.
            title.Bind(Visual.IsVisibleProperty, new Binding("IsRenaming") { Converter = BoolConverters.Not });

            var editor = new TabTitleEditor
            {
                FontSize = 16,
                Margin = new Thickness(2, 0, 0, 6),
                Padding = new Thickness(4, 0),
                MinHeight = 0,
                VerticalAlignment = VerticalAlignment.Center,
                [!TabTitleEditor.TitleProperty] = new Binding("Header"),
                [!TabTitleEditor.IsEditingProperty] = new Binding("IsRenaming") { Mode = BindingMode.TwoWay }
            };

            // The editor's DataContext is whichever tab the header shows at that moment; the new
            // title is stored as CustomHeader, and nothing is stored when the context is not a
            // TabItemModel.
            editor.Renamed += (_, e) =>
            {
                if (editor.DataContext is TabItemModel item)
                {
                    item.CustomHeader = e.Title;
                }
            };

            AutomationProperties.SetAutomationId(editor, "TabRenameBox");

            var grid = new Grid
            {
                Classes = { "chrome-height" },
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                VerticalAlignment = VerticalAlignment.Center
            };

            Grid.SetColumn(title, 1);
            Grid.SetColumn(editor, 1);

            grid.Children.Add(icon);
            grid.Children.Add(title);
            grid.Children.Add(editor);

            return grid;
        }

        private static ContentControl CreateTabIcon(Thickness margin)
        {
            return new ContentControl
            {
                Margin = margin,
                VerticalAlignment = VerticalAlignment.Center,
                ContentTemplate = TabIcons.Template,

                [!ContentControl.ContentProperty] = new Binding("Icon")
            };
        }

        private NativeTabContentHost CreateContentHost()
        {
            // Items other than TabItemModel are not native and get no factory; for a tab the
            // factory returns tab.Content at the moment it is called, not when the factory is
            // created.
            var host = new NativeTabContentHost
            {
                Store = mNativeContent,
                IsNative = item => item is TabItemModel,
                ContentFactory = item =>
                {
                    if (item is not TabItemModel tab)
                    {
                        return null;
                    }

                    return () => tab.Content;
                },
                PreAttachSize = NativeContentSize,
                SuppressFocusOnShow = IsAwaitingContentClick,
                Log = message => sLog.Debug(message),
                LogInfo = message => sLog.Info(message),
                LogError = (message, ex) => sLog.Error(message, ex)
            };

            // Bound to the tab strip's properties rather than the view model, so the host always
            // shows what the strip shows.
            host.Bind(NativeTabContentHost.ItemsSourceProperty, m_tabs.GetObservable(TabsControl.ItemsSourceProperty));
            host.Bind(NativeTabContentHost.SelectedItemProperty, m_tabs.GetObservable(TabsControl.SelectedItemProperty));

            return host;
        }

        private Grid CreateTitleBar()
        {
            var bar = new Grid
            {
                Classes = { "chrome-height" },
                Margin = new Thickness(0, 6, 0, 0),
                Background = Brushes.Transparent
            };

            // These handlers fire for presses anywhere in the bar, but IsDragAreaSource lets
            // through only presses on the bar itself or the drag area.
            bar.PointerPressed += m_dragArea_PointerPressed;
            bar.DoubleTapped += m_dragArea_DoubleTapped;
            bar.AddHandler(ContextRequestedEvent, mChromeMenus.OnTitleBarContextRequested, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            // The drag area, which lies behind the tab strip, serves as the strip's dock zone.
            m_tabs.DockZone = mDragArea;
            m_tabs.LeadingContent = CreatePopOutButton();

            var toolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // Each icon is drawn 16 smaller than its button in both directions, for example 17 by
            // 20 inside the 33 by 36 Logs button.
            toolbar.Children.Add(CreateToolbarButton(ToolbarIcon.Logs, "Logs", "Open Logs (Ctrl+Shift+L)",
                mViewModel.OpenLogsCommand, "ShowLogsButton", 33, 36,
                new Thickness(5, -4, 0, 0)));
            toolbar.Children.Add(CreateToolbarButton(ToolbarIcon.Settings, "Settings", Culture.CompareSelector.Settings,
                mViewModel.OpenSettingsCommand, null, 36, 38,
                new Thickness(2, -5, 2, 0)));
            toolbar.Children.Add(CreateToolbarButton(ToolbarIcon.Help, "Help", Culture.CompareSelector.Help,
                mViewModel.OpenKnowledgeBaseCmd, null, 36, 38,
                new Thickness(2, -5, 2, 0)));
            toolbar.Children.Add(CreateCaptionButton(ToolbarIcon.Minimize, "Minimize", MinimizeButton_Click));
            toolbar.Children.Add(mMaximizeButton);
            toolbar.Children.Add(CreateCaptionButton(ToolbarIcon.Close, "Close", CloseButton_Click, new Thickness(5, -5, 10, 0)));

            LayOutTitleBar(bar, mDragArea, m_tabs, toolbar);

            return bar;
        }

        internal static void LayOutTitleBar(Grid bar, Control dragArea, Control strip, Control toolbar)
        {
            // Column 0 takes the free width and column 1 fits the toolbar.
            bar.ColumnDefinitions = new ColumnDefinitions("*,Auto");

            Grid.SetColumn(dragArea, 0);

            // The strip is left-aligned over the drag area in the same column, and its 44 right
            // margin keeps some drag area clear to the right of the tabs; being added later, the
            // strip draws above the drag area.
            strip.Margin = new Thickness(0, 0, 44, 0);
            Grid.SetColumn(strip, 0);

            Grid.SetColumn(toolbar, 1);

            bar.Children.Add(dragArea);
            bar.Children.Add(strip);
            bar.Children.Add(toolbar);
        }

        private Button CreatePopOutButton()
        {
            return CreateToolbarButton(ToolbarIcon.PopOut, "Pop Out", Culture.CompareSelector.CompareSelector_OpenInWindow_Tooltip,
                mViewModel.OpenCompareSelectorInWindowCmd, "OpenCompareSelectorInWindowBtnVisible", 40, 40,
                new Thickness(7, -4, 2, 0));
        }

        private void OnTabWindowOpened(object? sender, EventArgs e)
        {
            mShellWindows.Register(this);
            // The handle is logged in hex, for example hwnd=0x1A2B3C.
            sLog.Info($"Shell window opened ({TelemetryWindowName}) hwnd=0x{Hwnd.ToInt64():X}");
        }

        private void m_dragArea_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Ignores presses already handled and presses that bubbled up from child controls such
            // as tabs and buttons.
            if (e.Handled || !IsDragAreaSource(sender, e.Source))
            {
                return;
            }

            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            // Only a left press that ShellChrome accepts starts a native window move.
            if (ShellChrome.ShouldBeginMoveDrag(e, this))
            {
                BeginMoveDrag(e);
            }
        }

        private void m_dragArea_DoubleTapped(object? sender, TappedEventArgs e)
        {
            if (IsDragAreaSource(sender, e.Source))
            {
                ToggleMaximized();
            }
        }

        private bool IsDragAreaSource(object? sender, object? source)
        {
            // The source equals the sender for presses on the bar's own background.
            return source == sender || source == mDragArea;
        }

        /// <summary>
        /// The tab menu target behind <paramref name="source"/>, with the
        /// tab when there is one (see <see cref="TabMenuTargets"/>).
        /// </summary>
        private TabMenuTarget ClassifyMenuTarget(object? source, out TabItemModel? tab) =>
            TabMenuTargets.Resolve(source, m_tabs.OwnsMenuEvent(source), out tab);

        /// <summary>
        /// A press that will open the tab menu or a chrome menu takes the focus
        /// away from the native content first, and again one pump later.
        /// </summary>
        private void Chrome_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only presses that will open the tab menu or a chrome menu take the focus.
            if (!WillOpenMenu(e))
            {
                return;
            }

            ShellChrome.TakeFocusFromNativeChild(this);

            // Taking the focus again after the queued input covers focus moving back into the
            // native child while the press is still being processed.
            Dispatcher.UIThread.Post(() => ShellChrome.TakeFocusFromNativeChild(this), DispatcherPriority.Input);
        }

        private bool WillOpenMenu(PointerPressedEventArgs e)
        {
            PointerPointProperties properties = e.GetCurrentPoint(this).Properties;

            // A non-right press counts only when it is a left press on the tab menu button; a
            // right press counts when the chrome menus say they will open for its source.
            if (properties.PointerUpdateKind != PointerUpdateKind.RightButtonPressed)
            {
                return properties.IsLeftButtonPressed && m_tabs.IsMenuButton(e.Source);
            }

            return mChromeMenus.WillOpenMenuFor(e.Source);
        }

        /// <summary>
        /// Raised when the tabs' menu or a chrome menu closes: the shared focus
        /// hand-off arms (see <see cref="ShellPopupFocus"/>) and the focus is
        /// restored shortly afterwards.
        /// </summary>
        private void TabsMenu_Closed(object? sender, EventArgs e)
        {
            mPopupFocus.PopupClosed();

            // One-shot 40 ms delay before restoring focus.
            DispatcherTimer.RunOnce(RestoreFocusAfterMenu, TimeSpan.FromMilliseconds(40));
        }

        private void RestoreFocusAfterMenu()
        {
            // Called before every early return, so each menu close reaches the hand-off even when
            // the focus is left alone.
            bool hadHandOffPass = mPopupFocus.TakePass();

            // A menu that has opened again in the meantime keeps the focus.
            if (mDisposed || m_tabs.IsTabMenuOpen || mChromeMenus.IsMenuOpen)
            {
                return;
            }

            if (!hadHandOffPass)
            {
                return;
            }

            // If the native content still holds the focus, it is pulled back into the window and,
            // when a tab title is being edited, the editor is focused with its text selected.
            if (NativeTabContentHasFocus())
            {
                ShellChrome.TakeFocusFromNativeChild(this);

                TabTitleEditor? editor = m_tabs.EditingTitleEditor;

                if (editor is not null)
                {
                    editor.Focus(NavigationMethod.Unspecified);
                    editor.SelectAll();
                }

                return;
            }

            // A tab being renamed keeps the focus.
            if (mViewModel.Tabs.Any(tab => tab.IsRenaming))
            {
                return;
            }

            TabItemModel? selected = mViewModel.SelectedTab;

            // Otherwise the selected tab's native content is focused, but only when this window
            // has the Win32 focus and the content host is not about to swap content and focus it
            // itself.
            if (selected is not null &&
                selected.Content is NativeTabContentBase native &&
                ShellChrome.HasWin32Focus(this) &&
                !mContentHost.DefersFocusToSwap(selected))
            {
                native.Focus();
            }
        }

        /// <summary>
        /// Window hook: a press inside a native content window closes the open
        /// menus and commits an open title edit.
        /// </summary>
        private IntPtr PopupArmHook(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The hook never sets handled and always returns zero, so the message keeps going to
            // the native window.
            if (!ShellChrome.IsPressInNativeChild(msg, wParam))
            {
                return IntPtr.Zero;
            }

            // Noted at once inside the hook; the UI work is posted to the dispatcher.
            mPopupFocus.ContentPressed();

            Dispatcher.UIThread.Post(ArmPopupHandOff);

            return IntPtr.Zero;
        }

        private void ArmPopupHandOff()
        {
            if (mDisposed)
            {
                return;
            }

            try
            {
                // The content is a child window, so the title editor never sees
                // the click that should commit it.
                m_tabs.EditingTitleEditor?.Commit();
                m_tabs.CloseTabMenu();
                mChromeMenus.CloseMenus();
            }
            finally
            {
                // In finally, so ShellPopupFocus hears that the press was handled even if
                // committing or closing a menu throws.
                mPopupFocus.ContentPressHandled();
            }
        }

        private bool NativeTabContentHasFocus()
        {
            // False when no tab is selected, its content is not native, or it has no browser host
            // yet.
            return mViewModel.SelectedTab?.Content is NativeTabContentBase { BrowserHost: not null } native &&
                   CefContentHost.ContainsFocus(native.Form);
        }

        private void Tabs_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            PointerPointProperties properties = e.GetCurrentPoint(m_tabs).Properties;

            // A right press on a tab is marked handled so it goes no further into the strip; right
            // presses elsewhere pass on.
            if (properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
            {
                if (ClassifyMenuTarget(e.Source, out TabItemModel? _) == TabMenuTarget.Tab)
                {
                    e.Handled = true;
                }

                return;
            }

            if (!properties.IsMiddleButtonPressed)
            {
                return;
            }

            // A middle press closes the tab under the pointer.
            if (ClassifyMenuTarget(e.Source, out TabItemModel? item) != TabMenuTarget.Tab ||
                item is null)
            {
                return;
            }

            // Closes through CloseCommand, so the press needs no separate handling by the strip.
            m_tabs.CloseCommand.Execute(item);
            e.Handled = true;
        }

        private void Window_KeyDown(object? sender, KeyEventArgs e)
        {
            if (IsTextEditingSource(e))
            {
                // Recorded on every down so a stale entry from an earlier press cannot hold back a
                // later key's up.
                mCefKeySwallowedKeyUp.Add(e.Key);
            }
            else
            {
                mCefKeySwallowedKeyUp.Remove(e.Key);
            }

            // The down is forwarded as RawKeyDown without offering it to the host's key handler;
            // the host that took it is stored for its KeyUp.
            IWebFrameHost? routedTo = TryForwardKeyToCefContent(e, KeyEventType.RawKeyDown, false);

            if (routedTo is not null)
            {
                mCefKeyPressRouted[e.Key] = routedTo;
            }
            else
            {
                mCefKeyPressRouted.Remove(e.Key);
            }
        }

        private void Window_KeyUp(object? sender, KeyEventArgs e)
        {
            if (e.Handled)
            {
                // Runs after the other KeyUp handlers, handled events included, so it records
                // whether anything handled the up.
                mCefKeyNavigationHandled.Add(e.Key);
            }
            else
            {
                mCefKeyNavigationHandled.Remove(e.Key);
            }
        }

        private void Window_PreviewKeyUp(object? sender, KeyEventArgs e)
        {
            // Remove returns whether the key was there, so each recorded entry is used once.
            bool handledBelow = mCefKeyNavigationHandled.Remove(e.Key);

            mCefKeyPressRouted.Remove(e.Key, out IWebFrameHost? routedTo);

            // A key whose down came from a text box is not forwarded on its up either.
            IWebFrameHost? upRoute = mCefKeySwallowedKeyUp.Remove(e.Key) ? null : TryForwardKeyToCefContent(e, KeyEventType.KeyUp, !handledBelow);

            // Example: F5 pressed while the chrome has focus and a browser tab is selected is
            // forwarded as down and up to the same host H, so the keyboard registry is not told.
            // If the up does not reach H, for example because the focus has moved into the
            // content, NoteKeyUp runs.
            if ((upRoute is not null) && ReferenceEquals(upRoute, routedTo))
            {
                // Down and up both went to the same CEF host.
                return;
            }

            System.Windows.Forms.Keys winFormsKey;
            // Keys with no WinForms equivalent are not reported to the registry.
            if (KeyCombination.TryToWinFormsKey(e.Key, out winFormsKey))
            {
                mKeyboardCommands.NoteKeyUp(winFormsKey);
            }
        }

        /// <summary>
        /// Whether <paramref name="e"/> originated in a text box or inside one.
        /// </summary>
        private static bool IsTextEditingSource(KeyEventArgs e) =>
            (e.Source as Visual)?.FindAncestorOfType<TextBox>(true) is not null;

        /// <summary>
        /// Forwards <paramref name="e"/> to the selected tab's web frame host
        /// when the key came from this window and the content does not hold the
        /// focus itself. With <paramref name="offerToHandler"/> the host's key
        /// handler may take the key first, which marks it handled.
        /// <para>
        /// Returns the forwarding host, or <see langword="null"/> when the key
        /// did not reach one — the caller pairs a down with an up by that host.
        /// </para>
        /// </summary>
        private IWebFrameHost? TryForwardKeyToCefContent(KeyEventArgs e, KeyEventType eventType, bool offerToHandler)
        {
            // Only keys from this window and outside text boxes are forwarded.
            if (!ShellChrome.OriginatesIn(this, e) ||
               IsTextEditingSource(e))
            {
                return null;
            }

            NativeTabContentBase? native = mViewModel.SelectedTab?.Content as NativeTabContentBase;

            // Content holding the focus itself gets the key natively, so forwarding would deliver
            // it twice.
            if (native?.BrowserHost is not { } host || CefContentHost.ContainsFocus(native.Form))
            {
                return null;
            }

            System.Windows.Forms.Keys winFormsKey;
            if (!KeyCombination.TryToWinFormsKey(e.Key, out winFormsKey))
            {
                return null;
            }

            bool control = (e.KeyModifiers & KeyModifiers.Control) != 0;
            bool alt = (e.KeyModifiers & KeyModifiers.Alt) != 0;
            bool shift = (e.KeyModifiers & KeyModifiers.Shift) != 0;

            // A host handler that takes the key marks it handled, and null is returned, so the key
            // is not recorded as forwarded.
            if (offerToHandler && host.HandleKey?.Invoke(winFormsKey, control, alt, shift, false) == true)
            {
                e.Handled = true;
                return null;
            }

            // When ForwardKey reports failure the key counts as not forwarded.
            if (!CefContentHost.ForwardKey(host, winFormsKey, control, alt, shift, eventType, sLog))
            {
                return null;
            }

            return host;
        }

        private void Window_SizeChanged(object? sender, EventArgs e)
        {
            // Bounds can be zero before the first layout, so Width and Height stand in for either
            // side that is still zero.
            UpdateSizeClass(Responsive.Responsive.Classify(Bounds.Width > 0 ? Bounds.Width : Width, Bounds.Height > 0 ? Bounds.Height : Height));

            // Settle only once the window stops moving or resizing.
            mLayoutDebounce.Stop();
            // Stop then Start restarts the 250 ms wait on every event, so a drag or resize
            // triggers one Tick after it ends.
            mLayoutDebounce.Start();
        }

        /// <summary>
        /// Any class other than Medium or Large, the smallest included, gets 232.
        /// </summary>
        private static double TabWidthFor(Responsive.Responsive.SizeClass sizeClass) => sizeClass switch
        {
            Responsive.Responsive.SizeClass.Medium => 272,
            Responsive.Responsive.SizeClass.Large => 312,
            _ => 232
        };

        /// <summary>
        /// Same split as TabWidthFor: 40, 45, otherwise 35.
        /// </summary>
        private static double ChromeHeightFor(Responsive.Responsive.SizeClass sizeClass) => sizeClass switch
        {
            Responsive.Responsive.SizeClass.Medium => 40,
            Responsive.Responsive.SizeClass.Large => 45,
            _ => 35
        };

        private void UpdateSizeClass(Responsive.Responsive.SizeClass sizeClass)
        {
            // Size events arrive continuously during a resize; resources are touched only when the
            // class actually changes.
            if (sizeClass == mSizeClass)
            {
                return;
            }

            mSizeClass = sizeClass;

            m_tabs.MaxTabWidth = TabWidthFor(sizeClass);

            Resources["ShellChromeHeight"] = ChromeHeightFor(sizeClass);
        }

        private void Window_ScalingChanged(object? sender, EventArgs e)
        {
            // Posted at Background priority so the hosts move after the layout at the new scale;
            // "dpi" is the reason passed to the hosts.
            Dispatcher.UIThread.Post(() => mContentHost.NotifyHostsMoved("dpi"), DispatcherPriority.Background);
        }

        /// <summary>
        /// Tells the hosts where the window came to rest once the settle
        /// debounce fires, and saves the geometry.
        /// </summary>
        private void Window_LayoutDebounce(object? sender, EventArgs e)
        {
            // Stopping makes the timer one-shot until the next size or position change restarts
            // it.
            mLayoutDebounce.Stop();

            mContentHost.NotifyHostsMoved("moved");

            SaveGeometryIfSettled();
        }

        private void Tabs_DragStateChanged(object? sender, DragStateChangedEventArgs e)
        {
            // Any other drag state clears the flag, so geometry saving resumes once the window
            // drag ends.
            mMovingWindow = e.NewState == DragState.WindowDragging;
        }

        private void SaveGeometryIfSettled()
        {
            // ShouldPersist is given whether this is the primary shell and whether the window is
            // being dragged.
            if (ShellGeometry.ShouldPersist(mShellWindows.PrimaryShell == this, mMovingWindow))
            {
                ShellGeometry.SaveGeometry(this);
            }
        }

        private async void OnClosing(object? sender, WindowClosingEventArgs e)
        {
            // Closing is raised again by the Close at the end of the first pass, and Next picks
            // the step from the cancel flag and the two pass flags.
            switch (ShellCloseSequence.Next(e.Cancel, mClosingConfirmed, mParkingOnClose))
            {
                case ShellCloseStep.ReportVetoed:
                    mCloseResult?.TrySetResult(false);
                    return;

                case ShellCloseStep.ParkAndClose:
                    // The second pass parks the content again and unhooks the window procedure,
                    // then lets the close go ahead.
                    mContentHost.ParkAll("closing");
                    Win32Properties.RemoveWndProcHookCallback(this, PopupArmHook);
                    return;

                case ShellCloseStep.AwaitDisposal:
                    sLog.Info("Close requested while the tabs are still being disposed; deferring to that close");
                    // A close requested during tab disposal is cancelled; the first pass's own
                    // Close finishes the job.
                    e.Cancel = true;
                    return;
            }

            // First request: cancel it, dispose the tabs, then close again.
            mParkingOnClose = true;

            // Read before Hide, which would change whether the window is active.
            mActivatedForClose = IsActive;

            // Must be set before the first await: the event arguments are read as soon as this
            // async void handler returns to its caller.
            e.Cancel = true;

            try
            {
                SaveGeometryIfSettled();
            }
            catch (Exception ex)
            {
                // A failed geometry save is only logged; the close continues.
                sLog.Warn("Saving the shell window geometry on close failed", ex);
            }

            try
            {
                mContentHost.ParkAll("closing");
                Hide();
            }
            catch (Exception ex)
            {
                // If parking or hiding fails, the close is abandoned, the pass flag is reset and a
                // pending CloseAsync reports false.
                sLog.Error("Preparing the shell window for close failed; abandoning this close", ex);
                mParkingOnClose = false;
                mCloseResult?.TrySetResult(false);
                return;
            }

            // Every tab is recorded as recently closed before disposal, with one shared timestamp.
            mRecentlyClosed.RecordAll(mViewModel.Tabs, DateTimeOffset.Now);

            try
            {
                await mViewModel.DisposeAllTabsAsync();
            }
            catch (Exception ex)
            {
                // Disposal errors are logged and the window still closes.
                sLog.Error("Error disposing tabs on close", ex);
            }

            mClosingConfirmed = true;

            // Raises Closing again, which now takes the second-pass step.
            Close();
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            mDisposed = true;
            // Every subscription made in the constructor is undone here except the window's own
            // Opened, Closing and Closed handlers and the key handlers.
            mLayoutDebounce.Stop();

            mLayoutDebounce.Tick -= Window_LayoutDebounce;
            mTelemetry.Detach();
            PositionChanged -= Window_SizeChanged;
            SizeChanged -= Window_SizeChanged;
            ScalingChanged -= Window_ScalingChanged;
            m_tabs.DragStateChanged -= Tabs_DragStateChanged;
            m_tabs.TabMenuClosed -= TabsMenu_Closed;
            mChromeMenus.MenuClosed -= TabsMenu_Closed;

            m_tabs.CloseTabMenu();

            // Cleared so the view model no longer calls back into a closed window.
            mViewModel.ContentAreaSize = null;

            mShellWindows.Unregister(this);

            // Read before TrySetResult completes the pending close.
            bool closeReported = mCloseResult?.Task.IsCompleted == false;

            mCloseResult?.TrySetResult(true);

            // Runs after Unregister, so the registry returns another shell window; HandsFocusOver
            // decides from whether this window was active, whether the close was awaited and
            // whether that window is minimized.
            if (mShellWindows.MostRecentlyActive is Window rescue &&
                ShellCloseSequence.HandsFocusOver(mActivatedForClose, closeReported, rescue.WindowState == WindowState.Minimized))
            {
                rescue.Activate();
            }
        }

        private void OnChromeWindowStateChanged(WindowState state)
        {
            // When ShellChrome gives no insets for the state, margins, frame and icon are left as
            // they are.
            if (ShellChrome.InsetsFor(state) is not { } insets)
            {
                return;
            }

            var (frame, content) = insets;

            bool maximized = state is WindowState.Maximized or WindowState.FullScreen;

            mChromeGrid.Margin = frame;

            mContentHost.Margin = content;

            // The border is hidden when maximized or full screen, and the caption button shows
            // Restore instead of Maximize.
            mWindowFrame.IsVisible = !maximized;

            mMaximizeButton.Content = ToolbarIcons.Create(
                maximized ? ToolbarIcon.Restore : ToolbarIcon.Maximize,
                mMaximizeButton,
                14,
                14);

            AutomationProperties.SetName(mMaximizeButton, maximized ? "Restore" : "Maximize");
        }

        private void ToggleMaximized()
        {
            if (WindowState != WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                // The saved size is read before leaving the maximized state and applied right
                // after, so the window returns to its remembered size.
                var sizeBeforeMaximize = ShellGeometry.ReadSavedSize();

                WindowState = WindowState.Normal;

                ShellGeometry.ApplySize(this, sizeBeforeMaximize, null);
            }
        }

        private WindowState GetWindowState()
        {
            return WindowState;
        }

        private void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        private void MaximizeButton_Click(object? sender, RoutedEventArgs e)
        {
            ToggleMaximized();
        }

        private void ShowTabMenuDeferred()
        {
            if (mDisposed)
            {
                return;
            }

            ShellChrome.TakeFocusFromNativeChild(this);
            m_tabs.ShowTabMenu();
        }

        private void OnStateSettled()
        {
            mContentHost.NotifyHostsMoved("state");
        }

        /// <summary>
        /// Marks the closing tab's native content and hands the tab to the view
        /// model one pump later, after the removal that closes it has finished.
        /// </summary>
        private void Tabs_ClosingItem(TabClosingEventArgs e)
        {
            if (e.Item is not TabItemModel tab)
            {
                return;
            }

            mNativeContent.MarkClosing(tab);

            // Posted so the view model handles the tab after the tab strip has finished removing
            // it.
            Dispatcher.UIThread.Post(() => mViewModel.HandleTabClosedAsync(tab));
        }

        /// <summary>
        /// Whether showing native content should not take the focus: the tab
        /// menu or a chrome menu is open.
        /// </summary>
        private bool IsAwaitingContentClick() =>
            m_tabs.IsTabMenuOpen || mChromeMenus.IsMenuOpen;

        private void MinimizeButton_Click(object? sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        private static Button CreateToolbarButton(
            ToolbarIcon icon,
            string name,
            string tooltip,
            System.Windows.Input.ICommand command,
            string? visibilityPath,
            double width,
            double height,
            Thickness margin)
        {
            Button button = CreateToolbarIconButton(
                icon,
                name,
                tooltip,
                width,
                height,
                margin);

            button.Command = command;

            // A null path leaves the button always visible; otherwise its visibility follows that
            // view model property.
            if (visibilityPath is not null)
            {
                button.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
            }

            return button;
        }

        private static Button CreateToolbarIconButton(
            ToolbarIcon icon,
            string name,
            string tooltip,
            double width,
            double height,
            Thickness margin)
        {
            // The icon is inset 8 on each side of the button.
            return CreateToolbarIconButton(
                button => ToolbarIcons.Create(icon, button, width - 16, height - 16),
                name,
                tooltip,
                width,
                height,
                margin);
        }

        private static Button CreateToolbarIconButton(
            Func<Button, Control> content,
            string name,
            string tooltip,
            double width,
            double height,
            Thickness margin)
        {
            var button = new Button
            {
                Classes = { "toolbar" },
                Width = width,
                Height = height,
                Margin = margin,
                VerticalAlignment = VerticalAlignment.Center,
                Focusable = false,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };

            button.Content = content(button);

            AutomationProperties.SetName(button, name);
            ToolTip.SetTip(button, tooltip);

            return button;
        }

        private static Button CreateCaptionButton(ToolbarIcon icon, string name, EventHandler<RoutedEventArgs> click, Thickness? margin = null)
        {
            Button button = ShellChrome.CreateCaptionButton(name, click);

            button.Classes.Add("caption");

            // Caption buttons are 30 by 30 with a 14 by 14 icon; the default margin is 5 on both
            // sides, raised 5.
            button.Width = 30;
            button.Height = 30;
            button.Margin = margin ?? new Thickness(5, -5, 5, 0);
            button.VerticalAlignment = VerticalAlignment.Center;

            button.Content = ToolbarIcons.Create(icon, button, 14, 14);

            return button;
        }

        private void RegisterKeyboardCommands()
        {
            foreach ((KeyCombination combination, KeyboardCommandRegistry.KeyboardCommand command) in mKeyboardCommands.Commands)
            {
                KeyGesture? gesture = combination.ToAvaloniaKeyGesture();

                // Combinations that Avalonia cannot express as a gesture are logged and skipped,
                // so only those shortcuts are missing from this window.
                if (gesture is null)
                {
                    sLog.Warn($"Keyboard shortcut {combination} has no Avalonia gesture; not bound on the shell window");
                    continue;
                }

                // When a command has ShouldHandle it becomes the binding's CanExecute; each
                // RelayCommand captures its own combination from this iteration.
                KeyBindings.Add(new KeyBinding
                {
                    Gesture = gesture,
                    Command = command.ShouldHandle is { } shouldHandle
                        ? new RelayCommand(() => mKeyboardCommands.TryHandleKeyDown(combination), shouldHandle)
                        : new RelayCommand(() => mKeyboardCommands.TryHandleKeyDown(combination))
                });
            }
        }

        private System.Drawing.Size ContentAreaSizeInPixels()
        {
            // The host's bounds are converted to pixels with the window's RenderScaling.
            return ShellGeometry.ToPhysicalPixels(mContentHost.Bounds.Width, mContentHost.Bounds.Height, RenderScaling);
        }

        private System.Drawing.Size? NativeContentSize()
        {
            var bounds = mContentHost.Bounds;

            // Written as !(x > 0) so zero, negative and NaN sizes all return null, which means the
            // host has not been laid out yet.
            if (!(bounds.Width > 0) || !(bounds.Height > 0))
            {
                return null;
            }

            return ContentAreaSizeInPixels();
        }
    }
}
