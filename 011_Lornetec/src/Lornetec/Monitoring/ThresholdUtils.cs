/*
 * Decides whether a message level passes a configured threshold string.
 */
namespace Lornetec.Monitoring
{
    public static class ThresholdUtils
    {
        public static bool ShouldIgnore(string configLvlString, MonitoringMsgLevel incomingLevel)
        {
            var configLevel = ResolveThreshold(configLvlString);
            
            if (configLevel == MonitoringMsgLevel.Off)
                return true;
            if (configLevel == MonitoringMsgLevel.Debug) 
                return false;
            
            // Compares by the enum's numeric order; Off and Debug are decided above, before this
            // comparison.
            return incomingLevel < configLevel;
        }

        public static MonitoringMsgLevel ResolveThreshold(string thresholdStr)
        {
            // Null or empty gives Info; other text goes through case-sensitive Enum.Parse, which
            // throws on names it doesn't know.
            return string.IsNullOrEmpty(thresholdStr)
                ? MonitoringMsgLevel.Info
                : (MonitoringMsgLevel) System.Enum.Parse(typeof(MonitoringMsgLevel), thresholdStr);
        }
    }
}
