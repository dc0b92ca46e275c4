namespace Lornetec.Licensing.Desktop
{
    /// <summary>
    /// Result of one launch-start / daily / manual check.
    /// </summary>
    public enum LicenseCheckOutcome
    {
        /// <summary>
        /// A check produces exactly one of these outcomes.
        /// </summary>
        NoCachedLicense,
        AirGapped,
        Licensed,
        ExpiredServerCurrent,
        ExpiredServerUnreachable,
        Unlicensed,
    }
}
