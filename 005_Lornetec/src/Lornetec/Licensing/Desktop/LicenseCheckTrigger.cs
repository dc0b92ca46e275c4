namespace Lornetec.Licensing.Desktop
{
    /// <summary>
    /// What initiated a license check.
    /// </summary>
    public enum LicenseCheckTrigger
    {
        /// <summary>
        /// The name of each trigger matches the check kinds named in LicenseCheckOutcome.
        /// </summary>
        Startup,
        DailyTimer,
        ManualRefresh,
    }
}
