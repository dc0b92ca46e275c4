/*
 * Declares an internal sink that tracks a named event, with optional string properties and numeric
 * metrics that both default to null.
 */
using System.Collections.Generic;

namespace Lornetec.Sweeper.UI.Shell.Telemetry
{
    internal interface IShellTelemetrySink
    {
        void Track(string eventName, IReadOnlyDictionary<string, string> properties = null, IReadOnlyDictionary<string, double> metrics = null);
    }
}
