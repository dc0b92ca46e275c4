/*
 * Key names for extra data entries; values match member names.
 */
namespace Lornetec.Monitoring
{
    public static class MonitoringExtras 
    {
        public const string CurrentState = "CurrentState";
        public const string Message = "Message";
    }
}
