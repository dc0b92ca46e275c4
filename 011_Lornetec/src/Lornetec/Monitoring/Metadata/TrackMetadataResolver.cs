using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Monitoring.Metadata 
{
    /// <summary>
    /// The resolver TrackingModule registers for every lifetime: it picks the job-specific resolver
    /// from what the shared TrackContext holds. An export (an "ExportId" property) is resolved as an
    /// export, a set comparison (an "Identifier" property) as a comparison, and anything else
    /// reports no identifiers.
    /// </summary>
    public class TrackMetadataResolver : ITrackMetadataResolver
    {
        private readonly TrackContext _trackContext;

        public TrackMetadataResolver(TrackContext trackContext)
        {
            _trackContext = trackContext;
        }

        public TrackMetadata GetMetadata()
        {
            ITrackMetadataResolver resolver;
            if (_trackContext.Properties.ValueOrDefault(MonitoringProperties.ExportId) != null)
                resolver = new ExportTrackMetadataResolver(_trackContext);
            else if (_trackContext.ComparisonId != null)
                resolver = new ComparisonTrackMetadataResolver(_trackContext);
            else
                resolver = new EmptyTrackMetadataResolver();

            return resolver.GetMetadata();
        }
    }
}
