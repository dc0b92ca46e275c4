/*
 * Kind tag for IFileDetails, serialized by Newtonsoft.Json as the string "file" instead of its
 * numeric value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFileDetailsKind
    {
        [EnumMember(Value = "file")]
        File,
    }
}
