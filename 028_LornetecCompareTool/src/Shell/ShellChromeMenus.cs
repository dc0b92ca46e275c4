using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Styling;
using Avalonia.Threading;
using Lornetec.Culture;
using Lornetec.CompareTool.ComparisonDisplay;
using static Lornetec.Culture.Shared;
using Lornetec.Tabs.Avalonia;

namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// The two context menus the chrome owns: a window menu for the title bar and a tab menu for
    /// the tabs. Each is a single reused flyout; the tab menu is pointed at the clicked tab every
    /// time it opens.
    /// </summary>
    internal sealed class ShellChromeMenus
    {
        private static readonly KeyGesture ReopenClosedGesture =
            new(Key.T, KeyModifiers.Control | KeyModifiers.Shift);

        private readonly TabsControl tabs;
        private readonly MainWindowViewModel viewModel;
        private readonly IShellRecentlyClosedTabs recentlyClosed;
        private readonly ShellWindowActions window;

        private readonly ShellMenuFlyout windowMenu;
        private readonly ShellMenuFlyout tabMenu;

        /// <summary>
        /// The tab the tab menu points at.
        /// </summary>
        private TabItemModel? targetTab;

        /// <summary>
        /// Whether either menu's popup is still hosted.
        /// </summary>
        public bool IsMenuOpen => windowMenu.IsPresented || tabMenu.IsPresented;

        public ShellChromeMenus(
            TabsControl tabs,
            MainWindowViewModel viewModel,
            IShellRecentlyClosedTabs recentlyClosed,
            Avalonia.Styling.Styles windowStyles,
            ShellWindowActions window)
        {
            this.tabs = tabs;
            this.viewModel = viewModel;
            this.recentlyClosed = recentlyClosed;
            this.window = window;

            EnsureAutomationStyles(windowStyles);

            windowMenu = CreateWindowMenu();
            tabMenu = CreateTabMenu();

            windowMenu.Closed += OnMenuClosed;
            tabMenu.Closed += OnMenuClosed;
        }

        /// <summary>
        /// Raised when either menu closes.
        /// </summary>
        public event EventHandler? MenuClosed;

        /// <summary>Closes both menus and cancels any pending retry to show one.</summary>
        public void CloseMenus()
        {
            // Bumping the counter makes any queued retry in ShowMenu see a stale attempt number
            // and do nothing, so a closed menu is not reopened 40 ms later.
            windowMenuAttempt++;
            windowMenu.Hide();
            tabMenu.Hide();
        }

        /// <summary>
        /// Whether right-clicking <paramref name="source"/> opens one of these menus. Resolves to
        /// <c>false</c> on the tab-strip background and its buttons, which keep the library's own
        /// menu.
        /// </summary>
        public bool WillOpenMenuFor(object? source)
        {
            // The out tab is discarded; only the kind of target matters when deciding whether a
            // menu will open.
            var target = TabMenuTargets.Resolve(source, tabs.OwnsMenuEvent(source), out _);
            return target switch
            {
                TabMenuTarget.Tab => true,
                TabMenuTarget.TabStripBackground or TabMenuTarget.TabStripButton => false,
                _ => IsTitleBarSource(source)
            };
        }

        /// <summary>
        /// Shows the tab menu for a right-clicked tab, or the window menu for the rest of the
        /// chrome. The tab-strip background and its buttons are left to the library, and so is
        /// anything inside a button.
        /// </summary>
        public void OnTitleBarContextRequested(object? sender, ContextRequestedEventArgs e)
        {
            ArgumentNullException.ThrowIfNull(e);
            // Another handler already took this request; showing a second menu over it would stack
            // menus.
            if (e.Handled)
            {
                return;
            }

            var target = TabMenuTargets.Resolve(e.Source, tabs.OwnsMenuEvent(e.Source), out var tab);

            switch (target)
            {
                case TabMenuTarget.Tab:
                    // Point the shared tab menu at the clicked tab.
                    targetTab = tab;
                    // Falls back to the tab control as anchor when the source is not a control, so
                    // ShowAt always gets a visual to place against.
                    ShowThrottled(tabMenu, e.Source as Control ?? tabs, e);
                    break;

                // Left to the library's own menu.
                case TabMenuTarget.TabStripBackground or TabMenuTarget.TabStripButton:
                    return;

                default:
                    if (IsTitleBarSource(e.Source))
                    {
                        ShowThrottled(windowMenu, tabs, e);
                        break;
                    }
                    return;
            }

            // Only the two shown menus mark the request handled; the early returns leave it open
            // for the library or other handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Whether <paramref name="source"/> lies outside any <see cref="Button"/>; a click inside a
        /// button opens no window menu.
        /// </summary>
        private static bool IsTitleBarSource(object? source) =>
            source is not StyledElement element
                || element.FindLogicalAncestorOfType<Button>(includeSelf: true) is null;

        private ShellMenuFlyout CreateWindowMenu()
        {
            var newItem = MenuItem(TabBar_NewTab, "New tab", new KeyGesture(Key.T, KeyModifiers.Control),
                () => viewModel.AddNewComparisonCommand.Execute(null));
            var reopenItem = MenuItem(TabBar_ReopenClosedTab, "Reopen closed tab", ReopenClosedGesture,
                () => tabs.RestoreLastClosedTab());
            var exportItem = MenuItem(TabBar_ExportAllTabs, "Export All Tabs", null,
                () => viewModel.ExportAllTabsCommand.Execute(null));

            var minimizeItem = MenuItem(TabBar_Minimize, "Minimize", null, window.Minimize);
            var maximizeItem = MenuItem(TabBar_Maximize, "Maximize", null, window.ToggleMaxRestore);
            var closeItem = MenuItem(TabBar_CloseWindow, "Close window", null, window.Close);

            var menu = new ShellMenuFlyout
            {
                ItemsSource = new object[]
                {
                    newItem, reopenItem, exportItem,
                    new Separator(),
                    minimizeItem, maximizeItem, closeItem
                }
            };

            // Evaluated on every open because the reopen list, the add-button setting and the
            // window state can all change between opens of the one reused flyout.
            menu.Opening += (_, _) =>
            {
                // Hidden rather than disabled, matching whether the add button is shown at all.
                newItem.IsVisible = viewModel.ShowAddComparisonButton;
                reopenItem.IsEnabled = recentlyClosed.Entries.Count > 0;

                // Maximize doubles as restore: make the item say which it will do. The automation
                // name moves with it, so screen readers track the visible caption.
                var restored = window.ReadState() == WindowState.Maximized;
                SetItemLabel(maximizeItem, restored ? TabBar_Restore : TabBar_Maximize, restored ? "Restore" : "Maximize");
            };

            menu.FlyoutPresenterClasses.Add("window-menu");
            return menu;
        }

        private ShellMenuFlyout CreateTabMenu()
        {
            var renameItem = MenuItem(TabBar_RenameTab, "Rename tab", null, () =>
            {
                // Guarded because the menu can be invoked before any tab was targeted.
                if (targetTab is not null)
                {
                    targetTab.IsRenaming = true;
                }
            });

            var closeItem = MenuItem(Shared.Close, "Close", new KeyGesture(Key.W, KeyModifiers.Control),
                () =>
                {
                    if (targetTab is { } target)
                    {
                        tabs.CloseCommand.Execute(target);
                    }
                });

            var closeOthersItem = MenuItem(TabBar_CloseOtherTabs, "Close other tabs", null,
                () => CloseAll(OtherTabs()));
            var closeRightItem = MenuItem(TabBar_CloseTabsToTheRight, "Close tabs to the right", null,
                () => CloseAll(TabsToTheRight()));

            var reopenItem = MenuItem(TabBar_ReopenClosedTab, "Reopen closed tab", ReopenClosedGesture,
                () => tabs.RestoreLastClosedTab());

            var menu = new ShellMenuFlyout
            {
                ItemsSource = new object[]
                {
                    renameItem,
                    new Separator(),
                    closeItem,
                    closeOthersItem,
                    closeRightItem,
                    new Separator(),
                    reopenItem
                }
            };

            menu.Opening += (_, _) =>
            {
                // Disabled rather than hidden, so the menu keeps the same layout for every tab;
                // with one tab both close-others and close-right are off.
                closeOthersItem.IsEnabled = OtherTabs().Count > 0;
                closeRightItem.IsEnabled = TabsToTheRight().Count > 0;
                reopenItem.IsEnabled = recentlyClosed.Entries.Count > 0;
            };

            menu.FlyoutPresenterClasses.Add("tab-menu");
            return menu;
        }

        private ObservableCollection<TabItemModel> Tabs => viewModel.Tabs;

        private IReadOnlyList<TabItemModel> OtherTabs() =>
            targetTab is { } target ? TabMenuTargets.OthersThan(Tabs, target) : Array.Empty<TabItemModel>();

        private IReadOnlyList<TabItemModel> TabsToTheRight() =>
            targetTab is { } target ? TabMenuTargets.RightOf(Tabs, target) : Array.Empty<TabItemModel>();

        /// <summary>
        /// Copied to a list first because each close removes a tab from the live collection the
        /// victims are drawn from, which would otherwise break the enumeration.
        /// </summary>
        private void CloseAll(IEnumerable<TabItemModel> victims)
        {
            foreach (var tab in victims.ToList())
            {
                tabs.CloseCommand.Execute(tab);
            }
        }

        private static MenuItem MenuItem(string header, string automationName, KeyGesture? gesture, Action invoked)
        {
            var item = new MenuItem { InputGesture = gesture };
            SetItemLabel(item, header, automationName);
            item.Click += (_, _) => invoked();
            return item;
        }

        private static void SetItemLabel(MenuItem item, string header, string automationName)
        {
            item.Header = header;
            AutomationProperties.SetName(item, automationName);
        }

        // Gives each menu's presenter an automation name, keyed on the presenter class the menu
        // adds.
        private static void EnsureAutomationStyles(Avalonia.Styling.Styles styles)
        {
            (string FlyoutClass, string AutomationName)[] menus =
            [
                ("window-menu", "Tab Bar Menu"),
                ("tab-menu", "Tab Menu")
            ];

            foreach (var (flyoutClass, automationName) in menus)
            {
                // Pairs with the FlyoutPresenterClasses added in the menu factories; renaming a
                // class on one side only drops the presenter's automation name.
                var style = new Style(x => x.OfType<MenuFlyoutPresenter>().Class(flyoutClass));
                style.Setters.Add(new Setter(AutomationProperties.NameProperty, automationName));
                styles.Add(style);
            }
        }

        /// <summary>
        /// Shared by both menus, so showing either one cancels a pending retry of the other; only
        /// the latest request may retry.
        /// </summary>
        private int windowMenuAttempt;

        private void OnMenuClosed(object? sender, EventArgs e) => MenuClosed?.Invoke(this, EventArgs.Empty);

        private void ShowThrottled(ShellMenuFlyout menu, Control anchor, ContextRequestedEventArgs e)
        {
            // Opens at the pointer for mouse requests; a keyboard request has no position and
            // opens at the anchor instead.
            var showAtPointer = e.TryGetPosition(null, out _);
            const int maxAttempts = 3;

            // Three tries 40 ms apart, so a menu gets up to about 80 ms to appear after the first
            // attempt.
            windowMenuAttempt++;
            ShowMenu(menu, anchor, showAtPointer, maxAttempts, windowMenuAttempt);
        }

        private void ShowMenu(ShellMenuFlyout menu, Control anchor, bool showAtPointer, int attemptsLeft, int attempt)
        {
            // Hiding first lets a reopen on a different tab or anchor move the flyout instead of
            // being ignored because it is already open.
            menu.Hide();
            menu.ShowAt(anchor, showAtPointer);

            // Stops once the popup is hosted or on the last attempt; a failed final attempt is
            // dropped without notice.
            if (menu.IsPresented || attemptsLeft <= 1)
            {
                return;
            }

            DispatcherTimer.RunOnce(
                () =>
                {
                    // A newer show or a CloseMenus call has changed the counter since this retry
                    // was queued, so the stale retry is skipped.
                    if (attempt == windowMenuAttempt)
                    {
                        ShowMenu(menu, anchor, showAtPointer, attemptsLeft - 1, attempt);
                    }
                },
                TimeSpan.FromMilliseconds(40));
        }

        /// <summary>
        /// A <see cref="MenuFlyout"/> that passes the dismissing click through and reports whether
        /// its popup is still hosted.
        /// </summary>
        private sealed class ShellMenuFlyout : MenuFlyout
        {
            /// <summary>
            /// The click that dismisses the menu still reaches the control beneath, so a
            /// right-click elsewhere can open the next menu in the same gesture.
            /// </summary>
            public ShellMenuFlyout() => OverlayDismissEventPassThrough = true;

            /// <summary>
            /// Checks the hosted popup rather than an open flag, so the retry loop can tell when
            /// ShowAt did not actually present it.
            /// </summary>
            public bool IsPresented => Popup.Host is not null;
        }
    }
}
