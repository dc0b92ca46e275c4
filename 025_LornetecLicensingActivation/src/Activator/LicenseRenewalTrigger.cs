namespace Lornetec.Licensing.Activation.Activator;

/// <summary>
/// Members have implicit values from 0, with Startup as the default value.
/// </summary>
public enum LicenseRenewalTrigger
{
    /// <summary>Host process startup.</summary>
    Startup,
    /// <summary>Periodic timer (default 24h).</summary>
    DailyTimer,
    /// <summary>User clicked a "validate license" affordance.</summary>
    ManualRefresh,
    /// <summary>Subscription lapsed mid-session — typed refund / cancel path.</summary>
    UserAction,
    /// <summary>A client asked for the licence while the desktop was connected (Redline in Email query).</summary>
    TriedLicenseWhenConnected
}
