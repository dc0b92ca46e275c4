using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lornetec.Culture;

namespace Lornetec.Dms.Imanage.CefAuth
{
    /// <summary>
    /// The modeless "waiting for your browser to finish signing in" window, shown while the
    /// system-browser sign-in is in progress. It carries a single Cancel button in an
    /// accent-tinted footer, themed with the SecondaryButtonStyle.
    /// </summary>
    internal sealed class ImanageSystemBrowserWaitDialog : Window
    {
        /// <summary>
        /// Raised when the user cancels the sign-in either by clicking Cancel or
        /// by closing the window.
        /// </summary>
        public event Action? Cancelled;

        private ImanageSystemBrowserWaitDialog(string endpointUrl)
        {
            Title = Messages.Imanage_SystemBrowserSignin_Title;
            Width = 460;
            // Only the height follows the content; the width stays fixed at 460 so long URLs wrap
            // instead of widening the window.
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            var app = System.Windows.Application.Current;
            var normalTextBlockStyle =
                (Style)app.FindResource("NormalTextBlock");
            var secondaryButtonStyle =
                (Style)app.FindResource("SecondaryButtonStyle");
            var tintedLightBrush =
                (Brush)app.FindResource("TintedLightBrush");

            string waitingMessage =
                Messages.Imanage_SystemBrowserSignin_Waiting.Replace(
                    "{0}", endpointUrl);

            var messageTextBlock = new TextBlock
            {
                Text = waitingMessage,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 0),
                Style = normalTextBlockStyle,
            };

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
            // Cancel raises Cancelled without closing; the window stays open until its owner
            // disposes the wait handle.
            cancelButton.Click += OnCancelClick;

            // Button row floated right in an accent-tinted footer strip.
            var footerBar = new Grid { HorizontalAlignment = HorizontalAlignment.Stretch };
            var footerButtons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            footerButtons.Children.Add(cancelButton);
            footerBar.Background = tintedLightBrush;
            footerBar.Children.Add(footerButtons);

            var contentPanel = new StackPanel { Margin = new Thickness(20, 20, 20, 16) };
            contentPanel.Children.Add(messageTextBlock);

            var root = new DockPanel();
            // Docking the footer first lets the message panel, as the last child, take the
            // remaining space.
            DockPanel.SetDock(footerBar, Dock.Bottom);
            root.Children.Add(footerBar);
            root.Children.Add(contentPanel);
            Content = root;

            // Closing the window also cancels the sign-in.
            Closed += (_, _) => Cancelled?.Invoke();
        }

        /// <summary>
        /// Builds and shows the waiter. Must run on the WPF dispatcher thread.
        /// </summary>
        public static ImanageSystemBrowserWaitDialog Show(string endpointUrl)
        {
            var dialog = new ImanageSystemBrowserWaitDialog(endpointUrl);
            // Owner must be set before Show; a modeless owned window also minimises and closes
            // with its owner.
            ImanageDialogOwner.Own(dialog);
            dialog.Show();
            return dialog;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e) =>
            Cancelled?.Invoke();
    }
}
