using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Lornetec.WebFrame
{
    /// <summary>
    /// Host lifecycle abstraction over the concrete WebFrameHost, so callers such as
    /// the pre-warm subsystem can work with hosts without depending on the concrete type.
    /// </summary>
    public interface IWebFrameHost : IDisposable
    {
        /// <summary>The native form hosting the CEF browser.</summary>
        Form Form { get; }

        /// <summary>Host-level shortcut handler. May be null.</summary>
        KeyHandler HandleKey { get; }

        /// <summary>True once the page's app has signaled readiness.</summary>
        bool IsReady { get; }

        /// <summary>Fires once when the page's app signals readiness.</summary>
        event EventHandler AppReady;

        /// <summary>Fires for framework- or page-level errors routed to the UI.</summary>
        event EventHandler<WebFrameErrorEventArgs> ErrorOccurred;

        /// <summary>Fires when DevTools is shown for this host.</summary>
        event EventHandler DevToolsShown;

        /// <summary>Pushes a state key/value to the page.</summary>
        void PushState(string name, object value);

        /// <summary>Dispatches a named event to the page.</summary>
        void PushEvent(string name, object payload = null);

        /// <summary>Registers a sync host command. Register it before the page might
        /// fire it on first render — see the pre-warm configure callback in
        /// WebFramePreWarmer.</summary>
        void OnCommand(string name, Action<string> handler);

        /// <summary>Registers an async host query.</summary>
        void OnQuery(string name, Func<string, Task<object>> handler);

        /// <summary>Opens Chromium DevTools for this host.</summary>
        void ShowDevTools();

        /// <summary>Reloads the CEF browser.</summary>
        void Reload();

        /// <summary>Schedules a redraw of the underlying browser, e.g. after the host
        /// form is parented onto a different top-level form.</summary>
        void ForceRedraw();

        /// <summary>Notifies the browser that its host form has moved so Chromium
        /// refreshes its cached view position. Call after the host form has been
        /// re-parented.</summary>
        void NotifyHostMoved();
    }

    /// <summary>Delegate for a single host-level keyboard shortcut. Return true to swallow.</summary>
    public delegate bool KeyHandler(System.Windows.Forms.Keys key, bool ctrl, bool alt, bool shift, bool keyDownSeen);
}
