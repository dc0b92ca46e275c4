/*
 * Holds the application's selected SupportedCulture and applies it to the calling thread and as
 * the default for new threads. InitializeCulture records the culture and sets both culture and UI
 * culture; CurrentCultureInfo then builds a CultureInfo from the stored value on each read.
 * UseForCurrentRequest changes only CultureInfo.CurrentCulture and CurrentUICulture and returns a
 * disposable that restores the earlier pair, leaving the stored SupportedCulture untouched. The
 * preference event fires only when RaiseLanguagePreferenceSavedForNextStartup is called.
 */
using System;
using System.Globalization;
using System.Threading;


using log4net;

namespace Lornetec.Culture.il8n;

public static class CultureManager
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CultureManager));

    /// <summary>
    /// Holds the enum's zero value until InitializeCulture runs.
    /// </summary>
    private static SupportedCulture _currentCulture;

    public static SupportedCulture CurrentCulture
    {
        get => _currentCulture;
        private set => _currentCulture = value;
    }

    /// <summary>
    /// StringLocalizer reads this for lookups, so an override from UseForCurrentRequest does not
    /// change which strings it returns.
    /// </summary>
    public static CultureInfo CurrentCultureInfo => CurrentCulture.ToCultureInfo();

    public static event EventHandler<LanguagePreferenceSavedForNextStartupEventArgs>? LanguagePreferenceSavedForNextStartup;

    public static void RaiseLanguagePreferenceSavedForNextStartup(SupportedCulture newCulture)
    {
        // Sender is null because the class is static.
        LanguagePreferenceSavedForNextStartup?.Invoke(null, new LanguagePreferenceSavedForNextStartupEventArgs(newCulture));
    }

    /// <summary>
    /// Initialize culture, configuring the threads and localization.
    /// </summary>
    public static void InitializeCulture(SupportedCulture culture)
    {
        SetAll(culture);
    }
    
    /// <summary>
    /// Temporarily use a specific culture (e.g. for testing). Dispose the returned value
    /// to revert to the previous culture.
    /// </summary>
    public static IDisposable UseForCurrentRequest(SupportedCulture culture)
    {
        // Captured before overwriting so disposal can restore them; nested overrides restore
        // correctly only when disposed in reverse order.
        var oldCulture = CultureInfo.CurrentCulture;
        var oldUiCulture = CultureInfo.CurrentUICulture;
        var newCulture = culture.ToCultureInfo();

        CultureInfo.CurrentCulture = newCulture;
        CultureInfo.CurrentUICulture = newCulture;

        return new ResetCulturesDisposable(oldCulture, oldUiCulture);
    }

    private static void SetAll(SupportedCulture culture)
    {
        CurrentCulture = culture;

        var cultureInfo = culture.ToCultureInfo();

        Thread.CurrentThread.CurrentCulture = cultureInfo;
        Thread.CurrentThread.CurrentUICulture = cultureInfo;
        // Defaults apply to threads that have not set their own culture.
        CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
    }

    #region Nested type: ResetCulturesDisposable

    private sealed class ResetCulturesDisposable : IDisposable
    {
        public ResetCulturesDisposable(CultureInfo culture, CultureInfo uiCulture)
        {
            _culture = culture;
            _uiCulture = uiCulture;
        }
        
        private readonly CultureInfo _culture;
        private readonly CultureInfo _uiCulture;
        
        #region Implementation of IDisposable

        /// <summary>
        /// Restores both values on whichever thread or async context calls Dispose.
        /// </summary>
        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            CultureInfo.CurrentUICulture = _uiCulture;
        }

        #endregion
    }

    #endregion
    
    public sealed class LanguagePreferenceSavedForNextStartupEventArgs : EventArgs
    {
        public LanguagePreferenceSavedForNextStartupEventArgs(SupportedCulture newCulture) => NewCulture = newCulture;
        
        public SupportedCulture NewCulture { get; }
    }
}
