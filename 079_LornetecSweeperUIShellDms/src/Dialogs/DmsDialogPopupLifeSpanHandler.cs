using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using log4net;
using Xilium.CefGlue;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

/// <summary>
/// Routes popups opened from a DMS dialog's browser (target="_blank" links and window.open).
/// Ordinary http(s) links are opened in the user's own browser. When the dialog's page opens a
/// real popup we host it in a window of our own: owned by, and stacked above, the dialog.
/// </summary>
internal sealed class DmsDialogPopupLifeSpanHandler : LifeSpanHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DmsDialogPopupLifeSpanHandler));

    private readonly Func<DmsDialogOwner> owner;
    private readonly IDialogWindowApi windows;
    private readonly Action<string> openExternally;

    /// <summary>The popups this handler has hosted, by browser identifier.</summary>
    private readonly OpenPopups popups = new();

    /// <summary>
    /// <paramref name="owner"/> supplies the dialog window the popup must follow - captured lazily
    /// rather than passed as a Window.
    /// </summary>
    public DmsDialogPopupLifeSpanHandler(Func<DmsDialogOwner> owner,
        IDialogWindowApi windows, Action<string> openExternally)
    {
        this.owner = owner;
        this.windows = windows;
        this.openExternally = openExternally;
    }

    /// <summary>The popups this handler has hosted, for frames addressed by browser identifier.</summary>
    internal OpenPopups Popups => popups;

    protected override bool OnBeforePopup(
        CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName,
        CefWindowOpenDisposition targetDisposition, bool userGesture,
        CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client,
        CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
    {
        // A top-level popup has no opener popup, so its owner is always the dialog window.
        return RoutePopup(targetUrl, targetDisposition, windowInfo, ref client,
            IntPtr.Zero, RequestedClientSize(popupFeatures));
    }

    /// <summary>The client size a popup's own features requested, or null when it asked for none.</summary>
    private static Size? RequestedClientSize(CefPopupFeatures features)
    {
        // A request with either side zero or missing counts as no request, so the window is never
        // enlarged for it.
        return features is { Width: > 0, Height: > 0 } ? new Size(features.Width!.Value, features.Height!.Value) : null;
    }

    /// <summary>
    /// Returning true cancels the popup in the browser. False lets it be created with the client
    /// set in ref client.
    /// </summary>
    internal bool RoutePopup(string targetUrl, CefWindowOpenDisposition disposition,
        CefWindowInfo windowInfo, ref CefClient client, IntPtr openerPopup = default, Size? requestedClient = null)
    {
        // Host a real popup in a window of our own.
        if (disposition == CefWindowOpenDisposition.NewPopup)
            return HostPopup(ref client, openerPopup, requestedClient);

        // Any other disposition (new tab, new window, background tab) is never hosted. It is
        // opened externally or dropped.
        if (IsHttpUrl(targetUrl))
        {
            openExternally(targetUrl);
        }
        else
        {
            // The URL is left out of the log. Only the disposition is recorded.
            Log.Warn($"Blocked a DMS dialog link that is not http(s) (disposition {disposition}).");
        }

        return true;
    }

    private static bool IsHttpUrl(string candidate)
    {
        // Relative or unparsable URLs fail here, as do schemes like file, javascript or mailto.
        return Uri.TryCreate(candidate, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
    }

    /// <summary>
    /// Creates a client for the popup's own browser. A popup opened by another hosted popup is
    /// owned by that popup's root window; any other popup is owned by the dialog.
    /// </summary>
    /// <param name="requestedClient">The client size the popup's own features asked for, if it asked at all.</param>
    private bool HostPopup(ref CefClient client, IntPtr? openerPopup, Size? requestedClient)
    {
        // The owner is resolved at popup time, so a dialog window created after this handler is
        // still picked up.
        var dialogOwner = owner();
        // Handing over the opener's root rather than the opener itself means a popup nested in a
        // popup's child window still stacks above that popup's top-level window.
        var ownerWindow = openerPopup is { } opener && opener != IntPtr.Zero
            ? windows.GetRoot(opener)
            : dialogOwner.Handle;
        client = new DialogPopupClient(
            new PopupChrome(dialogOwner, ownerWindow, windows, requestedClient), this);
        // The popup is not blocked. It is created with the client just assigned.
        return false;
    }

    /// <summary>
    /// The client of a popup's OWN browser: it routes a popup of its own by the dialog's rules,
    /// and records its browser in the registry all dialog popups share until it closes.
    /// </summary>
    internal sealed class DialogPopupClient : CefClient
    {
        private readonly DmsDialogPopupLifeSpanHandler router;
        private readonly PopupLifeSpan lifeSpan;

        /// <summary>Title events of the popup's own browser.</summary>
        private readonly PopupDisplay display;

        public DialogPopupClient(PopupChrome chrome, DmsDialogPopupLifeSpanHandler router)
        {
            this.router = router;
            Chrome = chrome;
            // Every nested popup's client shares the dialog handler's one registry, so closing the
            // dialog reaches popups at any depth.
            lifeSpan = new PopupLifeSpan(this, chrome, router.Popups);
            display = new PopupDisplay(chrome);
        }

        /// <summary>The windowing work this popup's window needs.</summary>
        internal PopupChrome Chrome { get; }

        protected override CefLifeSpanHandler GetLifeSpanHandler() => lifeSpan;
        protected override CefDisplayHandler GetDisplayHandler() => display;

        /// <summary>
        /// Answers a popup the popup's page opened, by the same rules the dialog's own browser
        /// runs by.
        /// </summary>
        internal bool RoutePopup(IntPtr opener, string targetUrl, CefWindowOpenDisposition disposition,
            CefWindowInfo windowInfo, ref CefClient client, Size? requestedClient = null)
        {
            // Nested popups take the same route as the dialog's own, with this popup's window as
            // the opener, so grandchildren are owned by it.
            return router.RoutePopup(targetUrl, disposition, windowInfo, ref client, opener,
                requestedClient);
        }

        /// <summary>
        /// Routes the popup's OWN child popups, dresses the popup's window once it is created and
        /// records the popup in the registry its dialog's popups share, so it closes with the dialog.
        /// </summary>
        private sealed class PopupLifeSpan : CefLifeSpanHandler
        {
            private readonly DialogPopupClient router;
            private readonly PopupChrome chrome;
            private readonly OpenPopups popups;

            public PopupLifeSpan(DialogPopupClient router, PopupChrome chrome, OpenPopups popups)
            {
                this.router = router;
                this.chrome = chrome;
                this.popups = popups;
            }

            protected override bool OnBeforePopup(
                CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName,
                CefWindowOpenDisposition targetDisposition, bool userGesture,
                CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client,
                CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
            {
                // The opener passed on is this browser's window handle. When there is none, it
                // falls back to the dialog owner.
                return router.RoutePopup(OpenerPopup(browser), targetUrl, targetDisposition,
                    windowInfo, ref client, RequestedClientSize(popupFeatures));
            }

            protected override void OnAfterCreated(CefBrowser browser)
            {
                var popup = OpenerPopup(browser);
                // A browser with no native window is not dressed, but it is still registered below
                // so it can be closed.
                if (popup != IntPtr.Zero) chrome.Created(popup);

                var host = browser.GetHost();
                if (host == null) return;

                // The close is captured as a closure over the host, and it force-closes without
                // running unload handlers.
                popups.Opened(browser.Identifier, () => host.CloseBrowser(true));
            }

            protected override void OnBeforeClose(CefBrowser browser)
            {
                // A popup closed by the user leaves the registry, so DialogClosed never closes an
                // already-gone browser.
                popups.Closed(browser.Identifier);
            }
        }

        private static IntPtr OpenerPopup(CefBrowser browser)
        {
            var host = browser.GetHost();
            // IntPtr.Zero stands for "no window". Callers use it to skip the window work.
            return host != null ? host.GetWindowHandle() : IntPtr.Zero;
        }

        /// <summary>
        /// Titles the popup's window after the page loaded into it.
        /// </summary>
        private sealed class PopupDisplay : CefDisplayHandler
        {
            private readonly PopupChrome chrome;

            public PopupDisplay(PopupChrome chrome)
            {
                this.chrome = chrome;
            }

            protected override void OnTitleChange(CefBrowser browser, string title)
            {
                var popup = OpenerPopup(browser);
                if (popup != IntPtr.Zero) chrome.TitleChanged(popup, title);
            }
        }
    }

    /// <summary>
    /// The app-owned popup windows this handler is currently hosting, so they can be closed
    /// together with the dialog.
    /// </summary>
    internal sealed class OpenPopups
    {
        private readonly object gate = new();
        private readonly Dictionary<int, Action> closeByBrowser = new();
        private bool dialogClosed;

        /// <summary>
        /// Records the popup's close answer, under the popup's own browser identifier. Closes the
        /// popup on the spot when the dialog has already gone, since <see cref="DialogClosed"/> has
        /// already emptied the registry and nothing would ever close it.
        /// </summary>
        public void Opened(int browserId, Action close)
        {
            lock (gate)
            {
                // The check and the insert share the lock with DialogClosed. A popup either gets
                // into the registry before it is emptied, or it sees dialogClosed and closes
                // itself.
                if (!dialogClosed)
                {
                    closeByBrowser[browserId] = close;
                    return;
                }
            }

            // This runs outside the lock so a close that reenters Closed cannot deadlock.
            CloseQuietly(close);
        }

        public void Closed(int browserId)
        {
            lock (gate)
            {
                // Removing an unknown identifier is a no-op, so a duplicate or early close is
                // harmless.
                closeByBrowser.Remove(browserId);
            }
        }

        /// <summary>The dialog's browser is closing: close every popup it hosted, once.</summary>
        public void DialogClosed()
        {
            Action[] toClose;
            lock (gate)
            {
                // The flag is set in the same lock as the snapshot, so no popup can register after
                // the snapshot and be missed.
                dialogClosed = true;
                toClose = closeByBrowser.Values.ToArray();
                closeByBrowser.Clear();
            }

            // Closes run outside the lock, and one failing close does not stop the rest.
            foreach (var close in toClose)
            {
                CloseQuietly(close);
            }
        }

        private static void CloseQuietly(Action close)
        {
            try { close(); }
            catch (Exception ex) { Log.Warn("Could not close a DMS dialog popup.", ex); }
        }
    }

    /// <summary>
    /// Puts a hosted popup where its parent is and answers to its own handle.
    /// </summary>
    internal sealed class PopupChrome
    {
        private readonly DmsDialogOwner owner;
        private readonly IntPtr ownerWindow;
        private readonly IDialogWindowApi windows;

        /// <summary>
        /// The client size the popup itself asked its window be created at, or null when it asked
        /// for none.
        /// </summary>
        private readonly Size? requestedClient;

        public PopupChrome(DmsDialogOwner owner, IntPtr ownerWindow, IDialogWindowApi windows, Size? requestedClient = null)
        {
            this.owner = owner;
            this.ownerWindow = ownerWindow;
            this.windows = windows;
            this.requestedClient = requestedClient;
        }

        public void Created(IntPtr popup)
        {
            if (ownerWindow != IntPtr.Zero)
            {
                // Owning the popup keeps it above the dialog and closes or minimises it with the
                // dialog.
                windows.SetOwner(popup, ownerWindow);

                // Bring the popup above its owner, as topmost as the owner is.
                windows.BringToTop(popup, windows.IsTopmost(ownerWindow));
            }

            // Until the page titles it, the popup carries the dialog's caption.
            if (!string.IsNullOrWhiteSpace(owner.Caption)) windows.SetText(popup, owner.Caption);

            // Caption icons, so the user can tell the hosted window belongs to our dialog.
            if (owner.SmallIcon != IntPtr.Zero) windows.SetIcon(popup, true, owner.SmallIcon);
            // The false flag selects the big icon and true the small one, matching SetIcon's
            // second parameter.
            if (owner.BigIcon != IntPtr.Zero) windows.SetIcon(popup, false, owner.BigIcon);

            // This only ever grows the popup, and only when it asked for a size.
            if (requestedClient is { } client) EnlargeToFit(popup, client);
        }

        /// <summary>
        /// The client size a popup asked for, once it is known to have been clamped - scaled to the
        /// present DPI, since pixels are what the OS works in. A client smaller than nine tenths of
        /// the request on either side counts as clamped; anything else yields null.
        /// </summary>
        private static Size? ClampedClientSize(Size requested, uint dpi, Size got)
        {
            // The request is in 96-dpi units. For example, 800x600 at 144 dpi gives 1200x900.
            var target = new Size(Scaled(requested.Width, dpi),
                Scaled(requested.Height, dpi));
            // The 10% tolerance absorbs frame and rounding differences. At 1200x900, a client of
            // 1080x810 or more is left alone, but 1000x900 is grown.
            if (got.Width >= target.Width * 0.9 && got.Height >= target.Height * 0.9) return null;

            // Never shrink.
            return new Size(Math.Max(got.Width, target.Width), Math.Max(got.Height, target.Height));
        }

        /// <summary>
        /// The long widening stops pixels*dpi from overflowing int. The result is then cast back to
        /// int.
        /// </summary>
        private static int Scaled(int pixels, uint dpi) =>
            (int)Math.Round(pixels * (long)dpi / 96d, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Grows a hosted popup whose desktop could not hold what it asked for.
        /// </summary>
        private void EnlargeToFit(IntPtr popup, Size client)
        {
            var dpi = windows.GetDpi(popup);
            var got = windows.GetClientSize(popup);

            if (ClampedClientSize(client, dpi, got) is not { } target)
            {
                return;
            }

            Log.Info($"Growing a DMS dialog popup client from {got.Width}x{got.Height} to " +
                     $"{target.Width}x{target.Height} ({client.Width}x{client.Height} requested at {dpi} dpi).");

            windows.ResizeClient(popup, target);
        }

        public void TitleChanged(IntPtr popup, string title)
        {
            // An empty title falls back to the dialog's caption.
            var caption = string.IsNullOrWhiteSpace(title) ? owner.Caption : title;
            if (!string.IsNullOrWhiteSpace(caption)) windows.SetText(popup, caption);
        }
    }
}
