/*
 * Names two metadata kinds, comments and tracked changes, with the same JSON strings as the
 * matching EMetadataKind members but different numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENoteMetadataKind
    {
        [EnumMember(Value = @"comments")]
        Comments = 0,
        [EnumMember(Value = @"tracked-changes")]
        TrackedChanges = 1,
    }
}
