/*
 * Names the two accepted monitoring processor keys and tests a string against both using
 * EqualIgnoringCase.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Monitoring
{
    public static class KnownMonitorKeys
    {
        public const string Sentry = "sentry";
        public const string AppInsights = "appinsights";

        public static bool IsKnownKey(string value) =>
            value.EqualIgnoringCase(Sentry) || value.EqualIgnoringCase(AppInsights);
    }
}
