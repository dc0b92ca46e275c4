namespace Lornetec.Licensing.Activation.Activator;

public enum LicenseRenewalOutcome
{
    /// <summary>
    /// Starts at 1, so a default-initialised value of 0 matches no named outcome.
    /// </summary>
    Licensed = 1,
    NoCachedLicense,
    AirGapped,
    ExpiredServerCurrent,
    ExpiredServerUnreachable,
    Unlicensed,
    LapsedServerUnreachable,
    StoreUnreadable,

    /// <summary>The licence expired and the server no longer holds it as current.</summary>
    ExpiredServerLicenseAbsent
}
