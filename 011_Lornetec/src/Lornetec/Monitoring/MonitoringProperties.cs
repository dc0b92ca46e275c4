/*
 * Property key names attached to tracked events. Most values equal their member names through
 * nameof, but some are literals that differ: ComparisonId is "Identifier" and AccountId is
 * "AccountIdentifier", the same keys the delete and comparison metadata resolvers read from
 * TrackContext.Properties, so changing either value breaks those lookups.
 */
namespace Lornetec.Monitoring
{
    public static class MonitoringProperties
    {
        // restrict to max 150 characters
        // see: https://docs.microsoft.com/en-us/dotnet/api/microsoft.cci.asttoil.aggregator.event.properties?view=ppe-azure-enablement-sdk-1-builds-54500000-0-14
        public const string ComparisonId = "Identifier";
        public const string AccountId = "AccountIdentifier";

        public const string Pid = nameof(Pid);
        public const string ServerName = nameof(ServerName);
        public const string DotnetVersion = nameof(DotnetVersion);

        public const string Level = nameof(Level);
        public const string ProductName = nameof(ProductName);
        public const string ComponentName = nameof(ComponentName);
        public const string Environment = nameof(Environment);
        public const string Version = nameof(Version);
        public const string FailureDetails = nameof(FailureDetails);

        public const string IsOfficeComparison = nameof(IsOfficeComparison);
        public const string FileTypeLeft = nameof(FileTypeLeft);
        public const string FileTypeRight = nameof(FileTypeRight);
        public const string S3LocationLeft = nameof(S3LocationLeft);
        public const string S3LocationRight = nameof(S3LocationRight);
        public const string ComparisonType = nameof(ComparisonType);

        /// <summary>
        /// The same key ExportTrackMetadataResolver reads for its session and operation ids.
        /// </summary>
        public const string ExportId = nameof(ExportId);
        /// <summary>
        /// nameof names the ComparisonId constant, so the value is "ComparisonId", a different key
        /// from ComparisonId's own "Identifier".
        /// </summary>
        public const string ComparisonIdInExports = nameof(ComparisonId);

        public const string Mode = nameof(Mode);
        public const string Attempt = nameof(Attempt);

        public const string ProcessingTimeout = nameof(ProcessingTimeout);
        public const string PreviousTimestamp = nameof(PreviousTimestamp);
        public const string CurrentTimestamp = nameof(CurrentTimestamp);
        public const string CurrentComparisons = nameof(CurrentComparisons);
        public const string PortNr = nameof(PortNr);
        /// <summary>
        /// Dotted literal keys, not derived from member names.
        /// </summary>
        public const string ValidationErrorDetail = "Event.ValidationError.Detail";
        public const string ValidationErrorCategory = "Event.ValidationError.Category";

        public const string OrphanProcId = nameof(OrphanProcId);
    }
}
