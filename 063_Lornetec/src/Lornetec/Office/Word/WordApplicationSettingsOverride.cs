/*
 * Applies Word settings for the length of a using scope. The constructor snapshots the current
 * settings and then applies the new ones, and Dispose writes the snapshot back with the same
 * failOnErrors flag.
 */
using log4net;

namespace Lornetec.Office.Word;

// IDisposable that restores original settings
internal sealed class WordApplicationSettingsOverride : IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WordApplicationSettingsOverride));

    private readonly WordApplication _application;
    private readonly bool _failOnErrors;
    private readonly WordApplicationSettings _old;

    public WordApplicationSettingsOverride(WordApplication application, WordApplicationSettings settings, bool failOnErrors = false)
    {
        _application = application;
        _failOnErrors = failOnErrors;
        // The snapshot must be taken before the new settings are applied, or Dispose would restore
        // the overridden values. If ApplyTo throws, the object is never constructed, so a using
        // block does not call Dispose.
        _old = WordApplicationSettings.From(application);

        Log.Debug("Applying Word settings overrides.");
        settings.ApplyTo(application, failOnErrors);
    }

    public void Dispose()
    {
        Log.Debug("Restoring original Word settings.");
        _old.ApplyTo(_application, _failOnErrors);
    }
}
