/*
 * Draws a title bar in place of the system one: it shows the window title, moves the window on
 * drag, toggles maximize on double-click and carries minimize, maximize and close buttons. The
 * constructor builds the layout once, with no window known yet. Attaching to the visual tree finds
 * the host Window, subscribes to its property changes and syncs the title and maximize button.
 * Detaching undoes that. Every window action goes through _window, so nothing happens while it is
 * null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lornetec.Sweeper.UI.Shell.Chrome
{
    /// <summary>
    /// Title bar drawn by the shell in place of the system one (the window asks for
    /// <c>ExtendClientAreaChromeHints="NoChrome"</c>): shows the window title, moves the window on
    /// drag, toggles maximize on double-click and carries the minimize / maximize / close buttons.
    /// </summary>
    public class CustomTitleBar : UserControl
    {
        /// <summary>
        /// Used for the bar and each button, so the buttons fill the bar's full height.
        /// </summary>
        private const double BarHeight = 32;

        private readonly TextBlock _title;
        private readonly Button _maximizeButton;
        /// <summary>
        /// Set on attach and cleared on detach. It stays null when the top level is not a Window,
        /// and every action then does nothing.
        /// </summary>
        private Window? _window;

        public CustomTitleBar()
        {
            Height = BarHeight;
            // A transparent background, unlike none, is still hit-tested, so presses on empty
            // parts of the bar reach OnPointerPressed and can start a drag.
            Background = Brushes.Transparent;

            _title = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0),
                IsHitTestVisible = false,
            };

            var minimizeButton = CreateButton("\u2013", "Minimize");
            minimizeButton.Click += (_, _) => SetState(WindowState.Minimized);
            _maximizeButton = CreateButton("\u25A1", "Maximize");
            _maximizeButton.Click += (_, _) => ToggleMaximize();
            var closeButton = CreateButton("\u2715", "Close");
            closeButton.Click += (_, _) => _window?.Close();

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            buttons.Children.Add(minimizeButton);
            buttons.Children.Add(_maximizeButton);
            buttons.Children.Add(closeButton);

            // The title takes all the width the buttons leave; the buttons sit in the right-hand
            // column, sized to their content.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            grid.Children.Add(_title);
            Grid.SetColumn(buttons, 1);
            grid.Children.Add(buttons);
            Content = grid;
        }

        private static Button CreateButton(string glyph, string toolTip)
        {
            var button = new Button
            {
                Content = glyph,
                Width = 46,
                Height = BarHeight,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            ToolTip.SetTip(button, toolTip);
            return button;
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            _window = TopLevel.GetTopLevel(this) as Window;
            if (_window is not null)
            {
                _window.PropertyChanged += OnWindowPropertyChanged;
                // PropertyChanged reports only later changes, so the current title and state are
                // read once here.
                UpdateFromWindow();
            }
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            if (_window is not null)
            {
                // Unsubscribing keeps a detached bar from still reacting to the window and from
                // being held by it.
                _window.PropertyChanged -= OnWindowPropertyChanged;
                _window = null;
            }

            base.OnDetachedFromVisualTree(e);
        }

        private void OnWindowPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == Window.TitleProperty || e.Property == Window.WindowStateProperty)
            {
                UpdateFromWindow();
            }
        }

        private void UpdateFromWindow()
        {
            if (_window is null)
            {
                return;
            }

            _title.Text = _window.Title;
            var maximized = _window.WindowState == WindowState.Maximized;
            // While maximized, the button shows a restore glyph and tooltip; otherwise it shows
            // maximize.
            _maximizeButton.Content = maximized ? "\u2750" : "\u25A1";
            ToolTip.SetTip(_maximizeButton, maximized ? "Restore" : "Maximize");
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            // Skips right or middle presses and presses a child such as a button already handled,
            // so clicking a button never starts a drag.
            if (_window is null || e.Handled || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            // A double-click toggles maximize; a single press starts moving the window.
            if (e.ClickCount == 2)
            {
                ToggleMaximize();
            }
            else
            {
                // The platform takes over the move until the button is released.
                _window.BeginMoveDrag(e);
            }

            // Marked handled so ancestors do not also act on the press.
            e.Handled = true;
        }

        private void ToggleMaximize()
        {
            if (_window is null)
            {
                return;
            }

            // Maximized goes to Normal; Normal or Minimized goes to Maximized.
            SetState(_window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
        }

        private void SetState(WindowState state)
        {
            if (_window is not null)
            {
                _window.WindowState = state;
            }
        }
    }
}
