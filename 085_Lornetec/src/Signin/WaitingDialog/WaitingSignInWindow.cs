/*
 * Shows a modeless window asking the user to finish signing in for the given instance, and lets
 * callers hook cancellation. ShowWaiting builds and shows the window and returns it at once, so
 * the caller keeps it to register callbacks and to close it later. Callbacks live in one multicast
 * delegate that both the Cancel button and the Closed event invoke.
 */
#pragma warning disable SUT01, SUT02, SUT03, SUT04

using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C = Lornetec.Culture;

namespace Signin.WaitingDialog;

/// <summary>
/// Small native WPF window shown after the user confirms opening the system browser. Displays a
/// "waiting for sign-in" message and a single Cancel button. Registered callbacks run when Cancel
/// is clicked or the window is closed.
/// </summary>
internal sealed class WaitingSignInWindow : Window
{
    /// <summary>
    /// Holds every registered callback, or null when none are registered, which is why each call
    /// site uses ?.Invoke.
    /// </summary>
    private Action cancelAction;

    public void RegisterCompleted(Action value)
    {
        // Lock-free add: the loop combines the new callback onto the last value read and swaps it
        // in only if the field still holds that value. If another thread changed the field
        // meanwhile, CompareExchange returns the newer value and the loop retries with it.
        var current = cancelAction;
        Action observed;
        do
        {
            observed = current;
            var subscribers = (Action)Delegate.Combine(observed, value);
            current = Interlocked.CompareExchange(ref cancelAction, subscribers, observed);
        } while (!ReferenceEquals(current, observed));
    }

    public void UnregisterCompleted(Action value)
    {
        var current = cancelAction;
        Action observed;
        do
        {
            observed = current;
            // Delegate.Remove drops the last matching occurrence of value. If value was never
            // added, the field stays the same. Removing the only callback stores null.
            var subscribers = (Action)Delegate.Remove(observed, value);
            current = Interlocked.CompareExchange(ref cancelAction, subscribers, observed);
        } while (!ReferenceEquals(current, observed));
    }

    private WaitingSignInWindow(string instance)
    {
        Title = C.Messages.Imanage_SystemBrowserSignin_Title;
        Width = 460;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;

        var normalTextStyle = (Style)Application.Current.FindResource("NormalTextBlock");
        var secondaryButtonStyle = (Style)Application.Current.FindResource("SecondaryButtonStyle");
        var tintedLightBrush = (Brush)Application.Current.FindResource("TintedLightBrush");

        // Every literal {0} in the localised text is replaced by the instance string.
        var messageText = C.Messages.Imanage_SystemBrowserSignin_Waiting.Replace("{0}", instance);
        var message = new TextBlock
        {
            Text = messageText,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 0),
            Style = normalTextStyle,
        };

        var cancelButton = new Button
        {
            Content = C.Shared.Cancel,
            IsCancel = true,
            Width = double.NaN,
            MinWidth = 160,
            Padding = new Thickness(20, 10, 20, 10),
            Margin = new Thickness(8),
            Style = secondaryButtonStyle,
        };
        cancelButton.Click += CancelButton_Click;

        var buttonStack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        buttonStack.Children.Add(cancelButton);

        var footer = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Background = tintedLightBrush,
        };
        footer.Children.Add(buttonStack);

        var body = new StackPanel
        {
            Margin = new Thickness(20, 20, 20, 16),
        };
        body.Children.Add(message);

        var dock = new DockPanel();
        DockPanel.SetDock(footer, Dock.Bottom);
        dock.Children.Add(footer);
        dock.Children.Add(body);

        Content = dock;

        // Subscribed here so that closing the window any way, including from the title bar, runs
        // the registered callbacks.
        Closed += WatcherWindow_Closed;
    }

    /// <summary>
    /// Opens the window owned by the current real WPF window when one exists, otherwise centres it
    /// on screen.
    /// </summary>
    public static WaitingSignInWindow ShowWaiting(string instance)
    {
        var window = new WaitingSignInWindow(instance);

        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        owner ??= Application.Current?.MainWindow;
        if (owner != null && owner != window && owner.IsLoaded)
        {
            window.Owner = owner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        // Show returns at once instead of blocking like ShowDialog, so the caller must close the
        // window when sign-in ends.
        window.Show();
        return window;
    }

    /// <summary>
    /// The field is read once into an immutable delegate, so callbacks added or removed while it
    /// runs take effect only on the next invocation.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e) => cancelAction?.Invoke();

    private void WatcherWindow_Closed(object sender, EventArgs e) => cancelAction?.Invoke();
}
