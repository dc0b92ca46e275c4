/*
 * Derives comparison metadata from TrackContext on every call.
 */
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Monitoring.Metadata 
{
    public class ComparisonTrackMetadataResolver : ITrackMetadataResolver
    {
        private readonly TrackContext _trackContext;

        public ComparisonTrackMetadataResolver(TrackContext trackContext)
        {
            _trackContext = trackContext;
        }

        public TrackMetadata GetMetadata()
        {
            // E.g. comparison "c7" on attempt 2 gives operation id "c7-2": retries share the
            // session id but get distinct operation ids.
            var operationId = $"{_trackContext.ComparisonId}-{_trackContext.CurrentAttemptNumber}";
            return new TrackMetadata(_trackContext.ComparisonId, operationId, _trackContext.Properties.ValueOrDefault("AccountIdentifier"));
        }
    }
}
