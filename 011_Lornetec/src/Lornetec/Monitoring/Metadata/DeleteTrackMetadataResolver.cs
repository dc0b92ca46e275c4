/*
 * Metadata resolvers for deletion and for the no-metadata case: the deletion one tags the
 * Identifier property with a "-delete" suffix, while the empty one returns three nulls.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Monitoring.Metadata 
{
    public class DeleteTrackMetadataResolver : ITrackMetadataResolver
    {
        private readonly TrackContext _trackContext;

        public DeleteTrackMetadataResolver(TrackContext trackContext)
        {
            _trackContext = trackContext;
        }

        public TrackMetadata GetMetadata()
        {
            // E.g. "c7" gives "c7-delete"; a null value still yields "-delete", because string
            // concatenation treats null as empty.
            var identifier = _trackContext.Properties.ValueOrDefault("Identifier") + "-delete";
            return new TrackMetadata(identifier, identifier, _trackContext.AccountId);
        }
    }

    sealed class EmptyTrackMetadataResolver : ITrackMetadataResolver
	{
		public TrackMetadata GetMetadata()
		{
			return new TrackMetadata(null, null, null);
		}
	}
}
