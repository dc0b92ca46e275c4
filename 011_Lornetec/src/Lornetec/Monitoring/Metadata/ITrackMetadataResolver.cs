/*
 * Supplies session, operation and user ids for tracked events.
 */
namespace Lornetec.Monitoring.Metadata
{
    public interface ITrackMetadataResolver
    {
        TrackMetadata GetMetadata();
    }
}
