/*
 * Uses the ExportId property as both session and operation id, with the context's AccountId as
 * user id.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Monitoring.Metadata 
{
    public class ExportTrackMetadataResolver : ITrackMetadataResolver
    {
        private readonly TrackContext _trackContext;

        public ExportTrackMetadataResolver(TrackContext trackContext)
        {
            _trackContext = trackContext;
        }

        public TrackMetadata GetMetadata()
        {
            // If the property is absent, both ids take whatever ValueOrDefault returns.
            var trackerQueueKey = _trackContext.Properties.ValueOrDefault("ExportId");
            return new TrackMetadata(trackerQueueKey, trackerQueueKey, _trackContext.AccountId);
        }
    }
}
