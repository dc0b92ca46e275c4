/*
 * Builds a fixed-width modal window in code that asks the user to confirm opening the system
 * browser for iManage sign-in, then reports the answer. Prompt constructs the dialog, passes it to
 * ImanageDialogOwner.Own for ownership and placement, and runs it modally through
 * WindowSurfacing.ShowInFront. The open button sets DialogResult to true, which ends the modal,
 * and Prompt reads the checkbox only after that.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lornetec.Culture;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Utilities.NetFramework.WindowActivation;

namespace Lornetec.Dms.Imanage.CefAuth
{
    /// <summary>
    /// The "iManage sign-in happens in your browser" window: a message, a "don't show again"
    /// CheckBox and an accent-tinted footer with the <c>PrimaryButtonStyle</c>/<c>SecondaryButtonStyle</c>
    /// <c>Button</c>s to open the browser or cancel.
    /// </summary>
    internal sealed class ImanageSystemBrowserConfirmDialog : Window
    {
        /// <summary>
        /// Read by Prompt after ShowDialog returns, when the window is closed but the control still
        /// holds its IsChecked value.
        /// </summary>
        private readonly CheckBox dontShowAgainCheckBox;

        private ImanageSystemBrowserConfirmDialog(string endpointUrl)
        {
            Title = Messages.Imanage_SystemBrowserSignin_Title;
            Width = 460;
            SizeToContent = SizeToContent.Height;
            // ImanageDialogOwner.Own replaces this with CenterScreen when it cannot find a WPF
            // window for the owner handle.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            // Needs a running Application and all four resource keys; FindResource throws for a
            // missing key, so the dialog fails before it is ever shown.
            var app = System.Windows.Application.Current;
            var normalTextBlockStyle =
                (Style)app.FindResource("NormalTextBlock");
            var primaryButtonStyle =
                (Style)app.FindResource("PrimaryButtonStyle");
            var secondaryButtonStyle =
                (Style)app.FindResource("SecondaryButtonStyle");
            var tintedLightBrush =
                (Brush)app.FindResource("TintedLightBrush");

            var messageTextBlock = new TextBlock
            {
                Text = Messages.Imanage_SystemBrowserSignin_Confirm.Replace("{0}", endpointUrl),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12),
                Style = normalTextBlockStyle,
            };

            dontShowAgainCheckBox = new CheckBox
            {
                Content = Messages.Imanage_SystemBrowserSignin_DontShowAgain,
                Margin = new Thickness(0, 0, 0, 0),
            };

            // IsDefault lets Enter trigger this button; Width NaN means Auto, so the label can
            // widen it past MinWidth 160.
            var openButton = new Button
            {
                Content = Messages.Imanage_SystemBrowserSignin_OpenBrowser,
                IsDefault = true,
                Width = double.NaN,
                MinWidth = 160,
                Padding = new Thickness(20, 10, 20, 10),
                Margin = new Thickness(8),
                Style = primaryButtonStyle,
            };
            openButton.Click += OnOpenBrowserClick;

            // IsCancel makes Escape close the modal with a false result; it needs no Click
            // handler.
            var cancelButton = new Button
            {
                Content = Shared.Cancel,
                IsCancel = true,
                Width = double.NaN,
                MinWidth = 160,
                Padding = new Thickness(20, 10, 20, 10),
                Margin = new Thickness(8),
                Style = secondaryButtonStyle,
            };

            // Button row floated right in an accent-tinted footer strip.
            var footerBar = new Grid { HorizontalAlignment = HorizontalAlignment.Stretch };
            var footerButtons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            footerButtons.Children.Add(openButton);
            footerButtons.Children.Add(cancelButton);
            footerBar.Background = tintedLightBrush;
            footerBar.Children.Add(footerButtons);

            var contentPanel = new StackPanel { Margin = new Thickness(20, 20, 20, 16) };
            contentPanel.Children.Add(messageTextBlock);
            contentPanel.Children.Add(dontShowAgainCheckBox);

            // The footer is added and docked first so that the content panel, as the last child,
            // fills the remaining space.
            var root = new DockPanel();
            DockPanel.SetDock(footerBar, Dock.Bottom);
            root.Children.Add(footerBar);
            root.Children.Add(contentPanel);
            Content = root;
        }

        /// <summary>
        /// Shows the dialog modal and returns whether the user opened, plus the "don't show again"
        /// flag. Must run on the WPF dispatcher thread.
        ///
        /// Brings the dialog to the front before running the modal.
        /// </summary>
        public static ImanageSystemBrowserConfirmResult Prompt(string endpointUrl)
        {
            var dialog = new ImanageSystemBrowserConfirmDialog(endpointUrl);
            ImanageDialogOwner.Own(dialog);
            bool opened = false;
            // ShowDialog returns true only through OnOpenBrowserClick; Cancel, Escape or the close
            // box give false or null, leaving opened false.
            WindowSurfacing.ShowInFront(dialog, () => opened = dialog.ShowDialog() == true);
            return new ImanageSystemBrowserConfirmResult(
                opened,
                opened && dialog.dontShowAgainCheckBox.IsChecked == true);
        }

        private void OnOpenBrowserClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it and becomes ShowDialog's return
            // value.
            DialogResult = true;
        }
    }
}
