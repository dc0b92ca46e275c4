using System.Collections.Concurrent;
using log4net;

namespace Lornetec.WebFrame.PreWarm
{
    /// <summary>
    /// Registry of <see cref="PreWarmedHostToken"/>s keyed by app name.
    /// Producers hand tokens in via <see cref="Register"/>; the launch path takes
    /// them out via <see cref="TryTake(string)"/>.
    /// </summary>
    public sealed class WebFramePreWarmRegistry
    {
        // ---- Logging ---------------------------------------------------
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // ---- Members ---------------------------------------------------
        private readonly ConcurrentDictionary<string, PreWarmedHostToken> _tokensByApp
            = new ConcurrentDictionary<string, PreWarmedHostToken>();

        /// <summary>
        /// Registers a pre-warmed token under its app name. If a previous token
        /// exists for that app, the previous token is disposed and replaced.
        /// </summary>
        public void Register(string appName, PreWarmedHostToken token)
        {
            // Remove-then-add is not atomic; another Register can slip in between, which the
            // TryAdd check below handles.
            if (_tokensByApp.TryRemove(appName, out var stale))
            {
                log.Warn($"[PreWarmRegistry] Replacing existing token for '{appName}' — disposing old");
                try { stale.Dispose(); } catch { }
            }
            if (!_tokensByApp.TryAdd(appName, token))
            {
                // Concurrent Register raced an interleaving TryAdd — abandon this
                // incoming token rather than orphan a second one against a full key.
                log.Warn($"[PreWarmRegistry] Concurrent Register for '{appName}' — discarding incoming token");
                // The losing token is disposed because the caller handed ownership to the
                // registry.
                try { token.Dispose(); } catch { }
                return;
            }
            log.Info($"[PreWarmRegistry] Registered token for '{appName}'");
        }

        /// <summary>
        /// Removes and returns the pre-warmed token for the given app, or null if
        /// no token is registered. Caller owns the token after this returns.
        /// </summary>
        public PreWarmedHostToken TryTake(string appName)
        {
            // TryRemove gives one taker the token even under concurrent TryTake calls for the same
            // app.
            if (_tokensByApp.TryRemove(appName, out var token))
            {
                log.Info($"[PreWarmRegistry] Claimed token for '{appName}' (ready={token.IsReady}, failed={token.HasFailed})");
                return token;
            }
            return null;
        }

        /// <summary>True if a token is currently registered for the given app.</summary>
        public bool Has(string appName) => _tokensByApp.ContainsKey(appName);

        /// <summary>Disposes every registered token. Called on shutdown.</summary>
        public void DisposeAll()
        {
            // Enumerating a ConcurrentDictionary while removing is allowed; TryRemove skips keys
            // another thread already took.
            foreach (var key in _tokensByApp.Keys)
            {
                if (_tokensByApp.TryRemove(key, out var token))
                {
                    log.Info($"[PreWarmRegistry] Disposing unclaimed token for '{key}'");
                    try { token.Dispose(); } catch { }
                }
            }
        }
    }
}
