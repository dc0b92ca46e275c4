/*
 * Groups the alert, markup and update settings into one snapshot that can be read from a running
 * Word, built as a preset, or written back. From reads each group separately; a group that fails
 * is logged and left null. ApplyTo skips null groups and writes the rest in the order alerts,
 * markup, updates.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Office.Word;

internal sealed class WordApplicationSettings
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WordApplicationSettings));

    /// <summary>
    /// Although marked required, Alerts can still hold null after From, because DoAndCatch returns
    /// default when a read fails.
    /// </summary>
    public required WordApplicationAlertSettings Alerts { get; set; }
    public WordApplicationMarkupSettings? Markup { get; set; }
    public required WordApplicationUpdateSettings Updates { get; set; }

    public static WordApplicationSettings From(WordApplication application)
    {
        return new WordApplicationSettings {
            Alerts = DoAndCatch(() => WordApplicationAlertSettings.From(application)),
            Markup = DoAndCatch(() => WordApplicationMarkupSettings.From(application)),
            Updates = DoAndCatch(() => WordApplicationUpdateSettings.From(application)),
        };
    }

    /// <summary>
    /// Markup is left null, so applying this preset leaves Word's markup options untouched.
    /// </summary>
    public static WordApplicationSettings NoAlertsOrUpdates()
    {
        return new WordApplicationSettings {
            Alerts = WordApplicationAlertSettings.NoAlerts(),
            Updates = WordApplicationUpdateSettings.NoUpdates(),
        };
    }

    public void ApplyTo(WordApplication application, bool failOnErrors)
    {
        // A rethrow from one group stops the loop, so the groups after it are not applied.
        foreach (var settings in new WordApplicationSettingsBase<WordApplication>[] {Alerts, Markup, Updates}.WhereNotNull())
            DoAndCatch(() => {
                settings.ApplyTo(application);
                return true;
            }, settings.FailOnError || failOnErrors);
    }

    /// <summary>
    /// The alert and update groups are copied so that the new object can be edited without changing
    /// this one. The markup instance passed in is stored as it is, not copied.
    /// </summary>
    public WordApplicationSettings With(WordApplicationMarkupSettings? markupSettings)
    {
        return new WordApplicationSettings {
            Alerts = Alerts?.Clone(),
            Markup = markupSettings,
            Updates = Updates?.Clone(),
        };
    }

    /// <summary>
    /// On a caught error this returns default(T), which is null for the settings classes. ApplyTo
    /// wraps its call in a lambda returning true only so it can reuse this helper.
    /// </summary>
    private static T DoAndCatch<T>(Func<T> action, bool failOnErrors = false)
    {
        try {
            return action();
        } catch (Exception e) {
            if (failOnErrors) throw;
            Log.Error($"Error processing Word settings {typeof(T)}", e);
        }

        return default!;
    }
}
