using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xilium.CefGlue;

namespace Lornetec.Sweeper.UI.Shell.Dms.Browser;

/// <summary>
/// CEF implementation of <see cref="IBrowserSiteData"/>.
/// </summary>
/// <param name="window">
/// Supplies the never-shown window whose renderer clears the storages.
/// </param>
internal sealed class BrowserSiteDataCleaner(
    IHiddenBrowserWindow window) : IBrowserSiteData
{
    private static readonly ILog s_logger =
        LogManager.GetLogger(typeof(BrowserSiteDataCleaner));

    /// <summary>
    /// Longest the clear waits for the renderer to confirm the clears.
    /// </summary>
    private static readonly TimeSpan s_timeout = TimeSpan.FromSeconds(5);

    private readonly IHiddenBrowserWindow m_window = window;

    /// <summary>
    /// Removes the stored site data under each origin; see
    /// <see cref="IBrowserSiteData.ClearAsync"/> for the scope.
    /// </summary>
    public async Task<int> ClearAsync(
        IReadOnlyCollection<string> origins)
    {
        ClearWork work = new(origins, m_window);

        // If CEF will not queue the task nothing ran, so no browser exists and nothing needs
        // closing; 0 is returned before the try, and Dispose is skipped.
        if (!OnUiThread(work))
        {
            s_logger.Warn(
                "Could not post the site-data clear to the CEF UI thread.");

            return 0;
        }

        try
        {
            // Both must settle: the renderer's answers can arrive after the cookie pass finishes,
            // and the other way round.
            Task finished = Task.WhenAll(
                work.Tally.AllReported,
                work.SetupSettled);

            // Whatever finishes first, the wait ends after five seconds at most. The pending task
            // keeps running, and its late answers land in a tally nobody reads.
            Task winner = await Task.WhenAny(
                finished,
                Task.Delay(s_timeout)).ConfigureAwait(false);

            if (winner != finished)
            {
                s_logger.Warn(
                    "Site-data clear did not finish within "
                    + $"{s_timeout.TotalSeconds:0}s.");
            }

            // Successes count only when the cookie pass settled true. A timeout, a refused visit
            // or an exception in Execute all yield 0, even if some storage clears were confirmed.
            int cleared = work.SetupSettled.IsCompletedSuccessfully
                && await work.SetupSettled.ConfigureAwait(false)
                ? work.Tally.Succeeded
                : 0;

            s_logger.Info(
                $"Site-data clear: {cleared} of "
                + $"{origins.Count} origin(s) cleared.");

            return cleared;
        }
        finally
        {
            // Always posts the shutdown, even after a timeout, so a browser created later still
            // closes itself through m_closeRequested.
            work.Dispose();
        }
    }

    /// <summary>
    /// Runs <paramref name="task"/> on the CEF UI thread.
    /// </summary>
    /// <param name="task">What to run.</param>
    /// <returns><c>true</c> if it was queued.</returns>
    private static bool OnUiThread(CefTask task)
    {
        using CefTaskRunner runner =
            CefTaskRunner.GetForThread(CefThreadId.UI);

        return runner.PostTask(task);
    }

    /// <summary>
    /// Tells whether a cookie wants to be sent to a host, under the RFC 6265
    /// rules this clear needs: an exact host naturally, and on a dotted
    /// domain also a subdomain of it.
    /// </summary>
    /// <param name="cookieDomain">
    /// <see cref="CefCookie.Domain"/>.
    /// </param>
    /// <param name="host">The host being tested.</param>
    /// <returns>
    /// <c>true</c> if the cookie is sent to the host.
    /// </returns>
    internal static bool IsSentTo(string cookieDomain, string host)
    {
        // A leading dot marks a domain cookie. After trimming, ".example.com" and "example.com"
        // both compare as "example.com".
        string domain = cookieDomain.TrimStart('.');

        // A domain that is empty or only dots never matches. "sub.example.com" matches
        // ".example.com" but not a host-only "example.com". An exact match ignores case either
        // way.
        return domain.Length > 0
            && (host.Equals(domain, StringComparison.OrdinalIgnoreCase)
                || (cookieDomain.StartsWith('.')
                    && host.EndsWith(
                        "." + domain,
                        StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Reads the host of an absolute URL, or returns <c>null</c> for a
    /// string that is not one.
    /// </summary>
    /// <param name="url">The URL.</param>
    /// <returns>The host, or <c>null</c>.</returns>
    private static string? HostOf(string? url)
    {
        // A relative or malformed origin yields null, which the cookie pass then drops. Its
        // storage clear is still requested with the raw string.
        return Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
            ? uri.Host
            : null;
    }

    /// <summary>
    /// One clear's CEF work: the task posted to the UI thread, the hidden
    /// browser it creates, the observer of the renderer's answers, and the
    /// settled result the caller waits on.
    /// </summary>
    private sealed class ClearWork(
        IReadOnlyCollection<string> origins,
        IHiddenBrowserWindow window) : CefTask
    {
        private readonly IReadOnlyCollection<string> m_origins = origins;
        private readonly IHiddenBrowserWindow m_window = window;

        /// <summary>
        /// Continuations run asynchronously, so settling this on the CEF UI thread never runs the
        /// caller's await continuation inline there.
        /// </summary>
        private readonly TaskCompletionSource<bool> m_setup =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        private CefBrowserHost? m_host;
        private CefRegistration? m_registration;
        /// <summary>
        /// Read and written only on the UI thread: by BeginShutdown and by OnBrowser, which CEF
        /// calls there after creation.
        /// </summary>
        private bool m_closeRequested;

        /// <summary>
        /// Tallies the renderer's answers to the clears.
        /// </summary>
        public DevToolsResultTally Tally { get; } = new();

        /// <summary>
        /// Settled once the cookie pass has finished, with whether it ran.
        /// </summary>
        public Task<bool> SetupSettled => m_setup.Task;

        /// <summary>
        /// Posts the shutdown back to the UI thread, the only thread that may
        /// close the hidden browser or unregister the observer.
        /// </summary>
        public void Dispose()
        {
            if (!OnUiThread(new TaskOn(new Action(BeginShutdown))))
            {
                s_logger.Warn(
                    "Could not post the site-data browser close "
                    + "to the CEF UI thread.");
            }
        }

        /// <inheritdoc />
        protected override void Execute()
        {
            try
            {
                // Browser creation is asynchronous. OnBrowser runs later, possibly after the
                // cookie pass or after shutdown, so the tally is sealed there and not here.
                Begin();

                // Each origin is reduced to its host, so cookies are matched by host alone,
                // without scheme or port.
                CookieVisitor visitor = new(
                    m_origins
                        .Select(HostOf)
                        .OfType<string>()
                        .ToArray());

                using CefCookieManager manager =
                    CefCookieManager.GetGlobal(null);

                if (!manager.VisitAllCookies(visitor))
                {
                    s_logger.Warn(
                        "CEF refused to visit cookies; "
                        + "site data was not cleared.");

                    m_setup.TrySetResult(false);

                    return;
                }

                // CEF disposes the visitor when the visit ends, which completes Counted. Only then
                // is the setup marked as having run.
                visitor.Counted.ContinueWith(
                    Logged,
                    TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                // The browser may already be created, so the renderer may
                // later report a clear: seal the tally so it can complete.
                Tally.Seal();
                m_setup.TrySetException(ex);
            }
        }

        /// <summary>
        /// Creates the hidden browser.
        /// </summary>
        private void Begin()
        {
            CefBrowserHost.CreateBrowser(
                m_window.Create(),
                new HiddenClient(OnBrowser),
                new CefBrowserSettings(),
                string.Empty);
        }

        /// <summary>
        /// Stores the hidden browser's host and opens the work.
        /// </summary>
        /// <param name="browser">The hidden browser.</param>
        private void OnBrowser(CefBrowser browser)
        {
            try
            {
                CefBrowserHost host = browser.GetHost();

                // Shutdown ran before CEF created the browser. Nothing holds this host, so it must
                // be closed here or it stays alive.
                if (m_closeRequested)
                {
                    // The caller finished without waiting for us: tear the
                    // browser straight down instead of clearing storage
                    // nobody will ever hear about.
                    CloseAndDispose(host);

                    return;
                }

                m_host = host;
                ObserveAndClear(host);
            }
            catch (Exception setupEx)
            {
                s_logger.Warn(
                    "The site-data browser failed; storage clears "
                    + "cannot be confirmed.",
                    setupEx);

                // Sealing lets AllReported complete with whatever was submitted before the
                // failure, so the caller need not wait out the timeout.
                Tally.Seal();
            }
        }

        /// <summary>
        /// Watches the renderer's replies and asks for one storage clear per
        /// origin, then seals the tally.
        /// </summary>
        /// <param name="host">The hidden browser's host.</param>
        private void ObserveAndClear(CefBrowserHost host)
        {
            // The observer must be registered before any method runs, or an early result could
            // arrive unobserved and its origin would never count.
            m_registration = host.AddDevToolsMessageObserver(
                new ResultObserver(Tally));

            if (m_registration is null)
            {
                s_logger.Warn(
                    "CEF refused a DevTools observer; "
                    + "storage clears cannot be confirmed.");

                Tally.Seal();

                return;
            }

            foreach (string origin in m_origins)
            {
                CefDictionaryValue clear = CefDictionaryValue.Create();

                clear.SetString("origin", origin);
                clear.SetString("storageTypes", "all");

                int messageId = host.ExecuteDevToolsMethod(
                    0,
                    "Storage.clearDataForOrigin",
                    clear);

                // An id of 0 means CEF did not send the command. Nothing is recorded, so the run
                // does not wait for it and it never counts as a success.
                if (messageId != 0)
                {
                    Tally.Submitted(messageId);
                }
                else
                {
                    s_logger.Warn(
                        "CEF rejected a storage clear for one origin.");
                }
            }

            // Every submission is in.
            Tally.Seal();
        }

        /// <summary>
        /// Unregisters the observer and closes the hidden browser. Called
        /// only on the UI thread; a browser created afterwards closes itself
        /// in <see cref="OnBrowser"/>.
        /// </summary>
        private void BeginShutdown()
        {
            // Set before releasing, so a browser CEF creates after this point is torn down in
            // OnBrowser instead of being stored.
            m_closeRequested = true;

            // Take both so a second shutdown finds nothing to release.
            CefRegistration? registration = m_registration;
            CefBrowserHost? host = m_host;

            m_registration = null;
            m_host = null;

            try
            {
                // The observer is unregistered before the browser closes, so no result reaches the
                // tally during teardown.
                registration?.Dispose();
            }
            catch (Exception observerEx)
            {
                s_logger.Warn(
                    "Could not unregister the site-data DevTools observer.",
                    observerEx);
            }

            try
            {
                if (host is not null)
                {
                    CloseAndDispose(host);
                }
            }
            catch (Exception closeEx)
            {
                s_logger.Warn(
                    "Could not close the site-data browser.",
                    closeEx);
            }
        }

        /// <summary>
        /// Closes the hidden browser, then releases its host.
        /// </summary>
        /// <param name="host">The hidden browser's host.</param>
        private static void CloseAndDispose(CefBrowserHost host)
        {
            // Forced: the hidden browser has no one to ask.
            host.CloseBrowser(forceClose: true);
            host.Dispose();
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the CEF UI thread.
        /// </summary>
        private void Logged(Task<int> counted)
        {
            s_logger.Info(
                $"Site-data clear deleted {counted.Result} cookie(s).");

            m_setup.TrySetResult(true);
        }
    }

    /// <summary>
    /// The CEF client of the hidden browser: reports its creation and keeps
    /// it from taking focus.
    /// </summary>
    /// <param name="onCreated">
    /// Receives the hidden browser once CEF creates it.
    /// </param>
    private sealed class HiddenClient(
        Action<CefBrowser> onCreated) : CefClient
    {
        private readonly FocusHandler m_focus = new();
        private readonly LifeSpan m_lifeSpan = new(onCreated);

        /// <inheritdoc />
        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return m_lifeSpan;
        }

        /// <inheritdoc />
        protected override CefFocusHandler GetFocusHandler()
        {
            return m_focus;
        }

        private sealed class FocusHandler : CefFocusHandler
        {
            /// <summary>
            /// Returning true cancels the focus change.
            /// </summary>
            protected override bool OnSetFocus(
                CefBrowser browser,
                CefFocusSource source)
            {
                // Refuse focus so the hidden browser never takes it.
                return true;
            }
        }

        private sealed class LifeSpan(
            Action<CefBrowser> onCreated) : CefLifeSpanHandler
        {
            private readonly Action<CefBrowser> m_onCreated = onCreated;

            protected override void OnAfterCreated(CefBrowser browser)
            {
                m_onCreated(browser);
            }
        }
    }

    /// <summary>
    /// Folds the renderer's DevTools method results into the tally.
    /// </summary>
    private sealed class ResultObserver(
        DevToolsResultTally tally) : CefDevToolsMessageObserver
    {
        private readonly DevToolsResultTally m_tally = tally;

        /// <inheritdoc />
        protected override bool OnDevToolsMessage(
            CefBrowser browser,
            nint message,
            int messageSize)
        {
            // Not handled here, so CEF goes on to report method results.
            return false;
        }

        protected override void OnDevToolsMethodResult(
            CefBrowser browser,
            int messageId,
            bool success,
            nint result,
            int resultSize)
        {
            m_tally.Reported(messageId, success);
        }

        protected override void OnDevToolsEvent(
            CefBrowser browser,
            string method,
            nint parameters,
            int parametersSize)
        {
        }

        protected override void OnDevToolsAgentAttached(CefBrowser browser)
        {
        }

        protected override void OnDevToolsAgentDetached(CefBrowser browser)
        {
        }
    }

    /// <summary>
    /// A CEF task that runs an action.
    /// </summary>
    /// <param name="action">The action to run on the UI thread.</param>
    private sealed class TaskOn(Action action) : CefTask
    {
        private readonly Action m_action = action;

        /// <inheritdoc />
        protected override void Execute()
        {
            m_action();
        }
    }

    /// <summary>
    /// Visits the global store's cookies, deleting and counting those sent
    /// to any of the given hosts.
    /// </summary>
    /// <param name="hosts">
    /// The hosts whose cookies are deleted.
    /// </param>
    private sealed class CookieVisitor(
        IReadOnlyCollection<string> hosts) : CefCookieVisitor
    {
        private readonly IReadOnlyCollection<string> m_hosts = hosts;

        private readonly TaskCompletionSource<int> m_counted =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        private int m_deleted;

        /// <summary>
        /// Completes with the number of cookies deleted.
        /// </summary>
        public Task<int> Counted
        {
            get { return m_counted.Task; }
        }

        protected override bool Visit(
            CefCookie cookie,
            int count,
            int total,
            out bool delete)
        {
            string domain = cookie.Domain ?? string.Empty;

            // A cookie is deleted when any of the hosts would receive it. With no hosts, nothing
            // is deleted.
            delete = m_hosts.Any(host => IsSentTo(domain, host));

            if (delete)
            {
                m_deleted++;
            }

            // Returning true keeps the visit going through every cookie.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Set only on disposal, which CEF performs after the last visit. With no cookies
                // at all, this still completes with 0.
                m_counted.TrySetResult(m_deleted);
            }
        }
    }

}
