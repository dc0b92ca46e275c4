/*
 * Builds a fixed-width confirmation dialog in code that names the sign-in instance, and reports
 * the user's choice. ShowConfirmDialog builds the window, picks an owner and blocks in ShowDialog.
 * Only the Open button's handler sets DialogResult to true, so any other way of closing counts as
 * a refusal. The checkbox state is read after the window closes.
 */
#pragma warning disable SUT01, SUT02, SUT03, SUT04

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lornetec.Dms.Imanage.Auth;
using C = Lornetec.Culture;

namespace Signin.ConfirmDialog;

/// <summary>
/// Native WPF modal shown before handing the sign-in off to the user's system browser. Owned by the
/// active or main window when one exists, otherwise opens centred on screen.
/// </summary>
internal sealed class ConfirmWindow : Window
{
    /// <summary>
    /// Kept as a field so ShowConfirmDialog can still read the checkbox after ShowDialog has
    /// returned.
    /// </summary>
    private readonly CheckBox skipCheckBox;

    private ConfirmWindow(string instance)
    {
        Title = C.Messages.Imanage_SystemBrowserSignin_Title;
        Width = 460;
        // The width stays at 460 and the height follows the content, so a long instance name wraps
        // and makes the window taller.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;

        // FindResource throws if a key is missing, so all four resources must exist before the
        // window is built.
        var normalTextStyle = (Style)Application.Current.FindResource("NormalTextBlock");
        var primaryButtonStyle = (Style)Application.Current.FindResource("PrimaryButtonStyle");
        var secondaryButtonStyle = (Style)Application.Current.FindResource("SecondaryButtonStyle");
        var tintedLightBrush = (Brush)Application.Current.FindResource("TintedLightBrush");

        // Every literal {0} in the localised text is replaced by the instance string, with no
        // other formatting.
        var messageText = C.Messages.Imanage_SystemBrowserSignin_Confirm.Replace("{0}", instance);
        var message = new TextBlock
        {
            Text = messageText,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 12),
            Style = normalTextStyle,
        };

        var skip = new CheckBox
        {
            Content = C.Messages.Imanage_SystemBrowserSignin_DontShowAgain,
            Margin = new Thickness(0),
        };
        skipCheckBox = skip;

        var openButton = new Button
        {
            Content = C.Messages.Imanage_SystemBrowserSignin_OpenBrowser,
            IsDefault = true,
            Width = double.NaN,
            MinWidth = 160,
            Padding = new Thickness(20, 10, 20, 10),
            Margin = new Thickness(8),
            Style = primaryButtonStyle,
        };
        openButton.Click += OpenButton_Click;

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

        var buttonStack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        buttonStack.Children.Add(openButton);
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
        body.Children.Add(skip);

        var dock = new DockPanel();
        DockPanel.SetDock(footer, Dock.Bottom);
        dock.Children.Add(footer);
        dock.Children.Add(body);

        Content = dock;
    }

    /// <summary>
    /// Opens the window owned by the current real WPF window when one exists, otherwise centres it
    /// on screen. Returns the confirm result; OK is true only if the user explicitly clicked
    /// "Open browser" rather than closing the window.
    /// </summary>
    public static ImanageSystemBrowserConfirmResult ShowConfirmDialog(string instance)
    {
        var window = new ConfirmWindow(instance);

        // Prefers the active window and falls back to the main window. The new dialog is not shown
        // yet, so it cannot be the active one.
        var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        owner ??= Application.Current?.MainWindow;
        // The dialog is owned only by a loaded window. Otherwise it is left unowned and centred on
        // the screen.
        if (owner != null && owner != window && owner.IsLoaded)
        {
            window.Owner = owner;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        var accepted = window.ShowDialog() == true;
        // ShowDialog returns null or false unless DialogResult was set to true, so closing from
        // the title bar or with Esc means declined. The skip flag is forced false on decline, so
        // declining never suppresses the next prompt.
        return new ImanageSystemBrowserConfirmResult(accepted, accepted && window.skipCheckBox.IsChecked == true);
    }

    private void OpenButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
