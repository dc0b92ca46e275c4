/*
 * Read-only holder of session, operation and user ids, fixed by the constructor; each may be null,
 * as EmptyTrackMetadataResolver passes three nulls.
 */
using Lornetec.Monitoring;

namespace Lornetec.Monitoring 
{
    public class TrackMetadata
    {
        public string? SessionId => _sessionId;
        public string? OperationId => _operationId;
        public string? UserId => _userId;
        private readonly string? _sessionId;
        private readonly string? _operationId;
        private readonly string? _userId;

        public TrackMetadata(string? sessionId, string? operationId, string? userId) {
            _sessionId = sessionId;
            _operationId = operationId;
            _userId = userId;
        }

    }
}
