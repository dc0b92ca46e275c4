/*
 * Maps each BulkFileSource value to its own member name for use as a telemetry property; a value
 * outside the six listed members, such as an undefined cast integer, throws InvalidCaseException.
 */
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi
{
    /// <summary>
    /// A BulkFileSource member added without a matching arm here reaches the throwing default case
    /// instead of returning a name.
    /// </summary>
    public static class BulkFileSourceExtensions
    {
        /// <summary>
        /// Property value passed to telemetry events.
        /// </summary>
        public static string ToTelemetrySource(this BulkFileSource source) => source switch
        {
            BulkFileSource.Drop => nameof(BulkFileSource.Drop),
            BulkFileSource.AddVersions => nameof(BulkFileSource.AddVersions),
            BulkFileSource.CompareWithLatest => nameof(BulkFileSource.CompareWithLatest),
            BulkFileSource.TileBrowse => nameof(BulkFileSource.TileBrowse),
            BulkFileSource.Column => nameof(BulkFileSource.Column),
            BulkFileSource.VersionSelect => nameof(BulkFileSource.VersionSelect),
            _ => throw new InvalidCaseException(nameof(source)),
        };
    }
}
