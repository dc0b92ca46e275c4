using System.Drawing;
using log4net;
using Xilium.CefGlue;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.Dms.Avalonia.Dialogs;

/// <summary>Routes the links and popups a DMS dialog opens: popup windows are hosted in browser windows owned by
/// the dialog, other http(s) links are handed to the user's default browser and anything else is blocked.</summary>
internal sealed class DmsDialogPopupLifeSpanHandler : LifeSpanHandler
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(DmsDialogPopupLifeSpanHandler));

    /// <summary>The modal the dialog is hosted in, asked only when a popup needs it as its owner.</summary>
    private readonly Func<DmsDialogOwner> owner;
    private readonly IDialogWindowApi windows;
    private readonly Action<string> openExternally;

    /// <summary>Every popup the browser still has open.</summary>
    private readonly OpenPopups popups = new();

    public DmsDialogPopupLifeSpanHandler(Func<DmsDialogOwner> owner, IDialogWindowApi windows,
        Action<string> openExternally)
    {
        this.owner = owner;
        this.windows = windows;
        this.openExternally = openExternally;
    }

    /// <summary>Every popup the browser still has open.</summary>
    internal OpenPopups Popups => popups;

    /// <summary>
    /// Returning true stops the browser from creating its own popup, and returning false lets it go
    /// ahead with the client assigned here. A popup opened straight from the dialog has no opener
    /// popup, so it passes zero.
    /// </summary>
    protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl,
        string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture,
        CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client,
        CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess) =>
        RoutePopup(targetUrl, targetDisposition, windowInfo, ref client, 0, ClientSize(popupFeatures));

    /// <summary>
    /// Returns true in every case but a new-popup disposition. Links meant for a new tab or window
    /// open in the default browser, or are blocked, and no browser is created for them here.
    /// </summary>
    internal bool RoutePopup(string targetUrl, CefWindowOpenDisposition disposition, CefWindowInfo windowInfo,
        ref CefClient client, nint openerPopup = 0, Size? requestedClient = null)
    {
        if (disposition == CefWindowOpenDisposition.NewPopup)
        {
            return OpenAsPopupWindow(ref client, openerPopup, requestedClient);
        }

        if (IsWebAddress(targetUrl))
        {
            openExternally(targetUrl);
        }
        else
        {
            Logger.Warn($"Blocked a DMS dialog link that is not http(s) (disposition {disposition}).");
        }

        return true;
    }

    private static bool IsWebAddress(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
        (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);

    /// <summary>The client size a popup asks for; <see langword="null"/> when it asks for none.</summary>
    private static Size? ClientSize(CefPopupFeatures? features) =>
        features is { Width: > 0, Height: > 0 } ? new Size(features.Width.Value, features.Height.Value) : null;

    private bool OpenAsPopupWindow(ref CefClient client, nint openerPopup, Size? requestedClient)
    {
        // The owner is fetched even for nested popups, because the chrome still needs the dialog's
        // caption and icons.
        var dialogOwner = owner();
        // A popup opened by another popup is owned by that popup's root window. One opened by the
        // dialog, or by a popup without a native handle, is owned by the dialog itself.
        var parent = openerPopup != 0 ? windows.GetRoot(openerPopup) : dialogOwner.Handle;
        // Swapping in this client makes the new browser report its creation, title and close back
        // here.
        client = new DialogPopupClient(new PopupChrome(dialogOwner, parent, windows, requestedClient), this);
        return false;
    }

    /// <summary>The browsers a dialog still has open, closed with it.</summary>
    internal sealed class OpenPopups
    {
        private readonly object gate = new();
        private readonly Dictionary<int, Action> open = new();
        private bool dialogClosed;

        /// <summary>Closing a browser re-enters the handlers that are registered on it, so a browser's own close
        /// must happen outside the lock.</summary>
        public void Opened(int browserId, Action close)
        {
            lock (gate)
            {
                if (!dialogClosed)
                {
                    // A repeated browser id replaces the earlier close action.
                    open[browserId] = close;
                    return;
                }
            }

            // A browser that appears after the dialog has closed is closed at once, outside the
            // lock.
            CloseBrowser(close);
        }

        public void Closed(int browserId)
        {
            lock (gate)
            {
                // Removing an unknown id is harmless, such as one already cleared by DialogClosed.
                open.Remove(browserId);
            }
        }

        /// <summary>The dialog is going away, so the popups it opened are closed with it, and any that open
        /// afterwards are closed at once.</summary>
        public void DialogClosed()
        {
            Action[] abandoned;
            lock (gate)
            {
                dialogClosed = true;
                // The entries are snapshotted and cleared under the lock, so a Closed call made
                // while closing finds nothing left to remove.
                abandoned = open.Values.ToArray();
                open.Clear();
            }

            foreach (var close in abandoned)
            {
                CloseBrowser(close);
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so one popup that fails to close doesn't stop the
        /// rest from closing.
        /// </summary>
        private static void CloseBrowser(Action close)
        {
            try
            {
                close();
            }
            catch (Exception exception)
            {
                Logger.Warn("Could not close a DMS dialog popup.", exception);
            }
        }
    }

    /// <summary>Parents a popup under the window that opened it and follows the page's title, so the window
    /// reads as the DMS dialog it belongs to.</summary>
    internal sealed class PopupChrome
    {
        private readonly DmsDialogOwner dialogOwner;
        private readonly nint ownerWindow;
        private readonly IDialogWindowApi windows;
        private readonly Size? requestedClient;

        public PopupChrome(DmsDialogOwner owner, nint ownerWindow, IDialogWindowApi windows,
            Size? requestedClient = null)
        {
            dialogOwner = owner;
            this.ownerWindow = ownerWindow;
            this.windows = windows;
            this.requestedClient = requestedClient;
        }

        public void Created(nint popup)
        {
            if (ownerWindow != 0)
            {
                windows.SetOwner(popup, ownerWindow);
                // The owner's topmost state is passed on, so a popup opened over a topmost dialog
                // isn't buried behind it.
                windows.BringToTop(popup, windows.IsTopmost(ownerWindow));
            }

            if (!string.IsNullOrWhiteSpace(dialogOwner.Caption))
            {
                windows.SetText(popup, dialogOwner.Caption);
            }

            // A zero icon handle means the dialog has none, and the popup keeps its default.
            if (dialogOwner.SmallIcon != 0)
            {
                windows.SetIcon(popup, true, dialogOwner.SmallIcon);
            }

            if (dialogOwner.BigIcon != 0)
            {
                windows.SetIcon(popup, false, dialogOwner.BigIcon);
            }

            if (requestedClient is { } requested)
            {
                GrowToFit(popup, requested);
            }
        }

        /// <summary>Returns the size to grow to, or <see langword="null"/> to keep the client as it is: when the
        /// client already has at least 90% of the requested size on both axes.</summary>
        private static Size? GrowTo(Size requested, uint dpi, Size client)
        {
            // DIPs are scaled from 96 dpi, rounding halves up. For example, 1 DIP at 144 dpi is
            // 1.5, which rounds to 2.
            static int Px(int dip, uint dpi) => (int)Math.Round(dip * dpi / 96.0, MidpointRounding.AwayFromZero);

            var required = new Size(Px(requested.Width, dpi), Px(requested.Height, dpi));
            // Only when the client falls short of the request on an axis by more than 10%.
            var misses = client.Width < required.Width * 0.9 || client.Height < required.Height * 0.9;
            if (!misses)
            {
                return null;
            }

            // Each axis takes the larger of client and requirement, so a popup never shrinks. The
            // 1000x900 client above grows to 1200x900.
            return new Size(Math.Max(client.Width, required.Width), Math.Max(client.Height, required.Height));
        }

        private void GrowToFit(nint popup, Size requestedDips)
        {
            var dpi = windows.GetDpi(popup);
            var clientPx = windows.GetClientSize(popup);
            if (!(GrowTo(requestedDips, dpi, clientPx) is { } to))
            {
                return;
            }

            Logger.Info($"Growing a DMS dialog popup client from {clientPx.Width}x{clientPx.Height} to " +
                        $"{to.Width}x{to.Height} ({requestedDips.Width}x{requestedDips.Height} requested at {dpi} dpi).");
            windows.ResizeClient(popup, to);
        }

        public void TitleChanged(nint popup, string? title)
        {
            // An empty page title falls back to the dialog caption. When both are blank, the
            // window text is left unchanged.
            var effective = string.IsNullOrWhiteSpace(title) ? dialogOwner.Caption : title;
            if (!string.IsNullOrWhiteSpace(effective))
            {
                windows.SetText(popup, effective);
            }
        }
    }

    /// <summary>The client of a browser window hosting a popup DMS opened.</summary>
    internal sealed class DialogPopupClient : CefClient
    {
        private readonly DmsDialogPopupLifeSpanHandler router;
        private readonly LifeSpan lifeSpan;
        private readonly Display display;
        private readonly PopupChrome chrome;

        public DialogPopupClient(PopupChrome chrome, DmsDialogPopupLifeSpanHandler router)
        {
            this.router = router;
            this.chrome = chrome;
            lifeSpan = new LifeSpan(this, chrome, router.Popups);
            display = new Display(chrome);
        }

        internal PopupChrome Chrome => chrome;

        protected override CefLifeSpanHandler GetLifeSpanHandler() => lifeSpan;

        protected override CefDisplayHandler GetDisplayHandler() => display;

        internal bool RoutePopup(nint opener, string targetUrl, CefWindowOpenDisposition disposition,
            CefWindowInfo windowInfo, ref CefClient client, Size? requestedClient = null) =>
            router.RoutePopup(targetUrl, disposition, windowInfo, ref client, opener, requestedClient);

        /// <summary>The native window handle of the browser, or zero when it has no host.</summary>
        private static nint NativeWindowHandle(CefBrowser browser)
        {
            var host = browser.GetHost();
            // Zero means there is no native window, and callers then skip the window work.
            return host != null ? host.GetWindowHandle() : 0;
        }

        /// <summary>Sets up the popup's window once it is created, routes the popups it opens in turn and
        /// tracks it until it closes.</summary>
        private sealed class LifeSpan : CefLifeSpanHandler
        {
            private readonly DialogPopupClient client;
            private readonly PopupChrome chrome;
            private readonly OpenPopups popups;

            public LifeSpan(DialogPopupClient client, PopupChrome chrome, OpenPopups popups)
            {
                this.client = client;
                this.chrome = chrome;
                this.popups = popups;
            }

            protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl,
                string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture,
                CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient childClient,
                CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess) =>
                client.RoutePopup(NativeWindowHandle(browser), targetUrl, targetDisposition, windowInfo,
                    ref childClient, ClientSize(popupFeatures));

            protected override void OnAfterCreated(CefBrowser browser)
            {
                if (NativeWindowHandle(browser) is var native && native != 0)
                {
                    chrome.Created(native);
                }

                if ((browser.GetHost() is { } host))
                {
                    // forceClose closes without running the page's unload prompts. If the dialog
                    // has already closed, Opened closes the browser immediately.
                    popups.Opened(browser.Identifier, () => host.CloseBrowser(forceClose: true));
                }
            }

            protected override void OnBeforeClose(CefBrowser browser)
            {
                popups.Closed(browser.Identifier);
            }
        }

        /// <summary>Names the window after the page it is showing.</summary>
        private sealed class Display : CefDisplayHandler
        {
            private readonly PopupChrome chrome;

            public Display(PopupChrome chrome)
            {
                this.chrome = chrome;
            }

            protected override void OnTitleChange(CefBrowser browser, string title)
            {
                if (NativeWindowHandle(browser) is var native && native != 0)
                {
                    chrome.TitleChanged(native, title);
                }
            }
        }
    }
}
