namespace Lornetec.WebFrame.PreWarm
{
    /// <summary>
    /// Optional opt-in marker for per-app form controllers that want their
    /// WebFrameHost spawned ahead of the launch form appearing, so the CEF chain
    /// is already warm when the user clicks the app's tile.
    /// </summary>
    public interface IPreWarmable
    {
        /// <summary>App display/registry name. Must match <see cref="WebFramePreWarmer.Begin"/> appName.</summary>
        string AppName { get; }

        /// <summary>
        /// Whether pre-warm is enabled for this app. Implementations may return false to
        /// fall back to the inline-spawn launch path.
        /// </summary>
        bool ShouldPreWarm { get; }

        /// <summary>
        /// Spawns and starts navigation; returns token owned by the registry or
        /// discarded by the caller. Must not block on the host becoming ready.
        /// </summary>
        PreWarmedHostToken BeginPreWarm();
    }
}
