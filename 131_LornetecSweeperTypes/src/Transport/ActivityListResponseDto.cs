/*
 * Camel-case JSON response that holds a session id and activity records, and also exposes them
 * through IActivityListResponse.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ActivityListResponseDto : IActivityListResponse {

    public string SessionId { get; set; } = "";
    public List<ActivityRecordDto> Records { get; set; } = [];
    List<IActivityRecord> IActivityListResponse.Records {
        // Each get builds a new list, so changes made to it never reach Records.
        get => Records.ConvertAll<IActivityRecord>(x => x);
        set => throw new NotSupportedException("Use the concrete Records property");
    }
}
