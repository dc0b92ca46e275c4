extern alias activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Licensing;
using Lornetec.CompareTool.Updater;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.CompareTool.WebFrameManagement;
using log4net;
using Lornetec.WebFrame.PreWarm;

namespace Lornetec.CompareTool.SettingsUi.Settings;

/// <summary>
/// Provides lifecycle management for a shared SettingsViewModel instance.
/// Dependencies are injected at construction time.
/// </summary>
/// <remarks>
/// Implements <see cref="IPreWarmable"/> so the Settings webview can be
/// pre-warmed through <see cref="BeginPreWarm"/>.
/// </remarks>
public class SettingsViewModelFactory : IPreWarmable, IDisposable
{
    #region Fields and Constructor

    private static readonly ILog s_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private readonly SettingsCoreDependencies _core;
    private readonly LicenseDependencies _licenseDeps;
    private readonly RedlineDependencies _redlineDeps;
    private readonly DmsDependencies _dmsDeps;
    private readonly ChannelDependencies _channelDeps;
    private SettingsViewModel _viewModel;
    private readonly object _lock = new();

    /// <inheritdoc />
    public string AppName => "Settings";

    /// <inheritdoc />
    /// <remarks>
    /// Combined pre-warm gate:
    /// <list type="bullet">
    /// <item><description><c>SettingsPreWarmEnabled</c> — when off, no pre-warm.</description></item>
    /// <item><description><c>UseLocalBundleServerEnabled</c> — when on, pre-warm only if the
    /// <c>DEBUG_PREWARM_IN_DEV</c> environment variable is set to true.</description></item></list>
    /// </remarks>
    public bool ShouldPreWarm
    {
        get
        {
            // The feature flag is read on every access, so a change takes effect the next time the
            // gate is asked.
            if(!FeatureConfigurationRegistry.SettingsPreWarmEnabled.Value)
                return false;

            // Pre-warm outside local-bundle mode needs only the feature flag; local-bundle mode
            // also needs the environment variable.
            if(!FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value)
                return true;

            // Dev: explicit env opt-in for testing the dev-pre-warm path.
            return bool.TryParse(
                Environment.GetEnvironmentVariable("DEBUG_PREWARM_IN_DEV"),
                out var v) && v;
        }
    }

    /// <summary>
    /// <see cref="IPreWarmable.BeginPreWarm"/> delegate to the shared view model.
    /// </summary>
    public PreWarmedHostToken BeginPreWarm() => GetOrCreate().BeginPreWarm();

    /// <summary>
    /// Constructor with dependency injection.
    /// </summary>
    /// <param name="core">Core settings dependencies (updater, state, provider).</param>
    /// <param name="licenseDeps">License and feature-gating dependencies.</param>
    /// <param name="redlineDeps">Redline profiles dependencies.</param>
    /// <param name="dmsDeps">DMS export dependencies.</param>
    /// <param name="channelDeps">Dependencies for the internal channel-switching panel.</param>
    public SettingsViewModelFactory(
        SettingsCoreDependencies core,
        LicenseDependencies licenseDeps,
        RedlineDependencies redlineDeps,
        DmsDependencies dmsDeps,
        ChannelDependencies channelDeps)
    {
        // Values are stored as given without checks; a null core fails only when the view model is
        // constructed.
        _core = core;
        _licenseDeps = licenseDeps;
        _redlineDeps = redlineDeps;
        _dmsDeps = dmsDeps;
        _channelDeps = channelDeps;
    }
    #endregion

    /// <summary>
    /// Gets the shared SettingsViewModel instance, creating it if necessary.
    /// </summary>
    /// <returns>The SettingsViewModel instance.</returns>
    public SettingsViewModel GetOrCreate()
    {
        // The lock makes sure concurrent callers, such as the pre-warm path and the live path,
        // share one instance.
        lock (_lock)
        {
            if (_viewModel is null)
            {
                s_log.Debug("Creating shared SettingsViewModel instance");

                _viewModel = new SettingsViewModel(
                    _core, _licenseDeps, _redlineDeps, _dmsDeps, _channelDeps);
            }

            return _viewModel;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        GC.SuppressFinalize(this);

        lock (_lock)
        {
            // Disposal happens under the same lock, so GetOrCreate cannot hand out an instance
            // while it is being disposed. A later call creates a new one.
            _viewModel?.Dispose();
            _viewModel = null;
        }
    }
}
