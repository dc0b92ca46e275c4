namespace Lornetec.Monitoring
{
    /// <summary>
    /// Ordered by severity; code that compares levels depends on this order.
    /// </summary>
    public enum MonitoringMsgLevel
    {
        All,
        Debug,
        Info,
        Warning,
        Error,
        Fatal,

        /// <summary>
        /// No logging will occur.
        /// </summary>
        Off,
    }
}
