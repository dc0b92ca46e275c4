/*
 * Search modes for IFolderDetails.SearchMode, sent as "disabled", "mandatory" or "local". Because
 * that property is nullable and null-ignored, a folder may omit it.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFolderDetailsSearchMode
    {
        [EnumMember(Value = "disabled")]
        Disabled,
        [EnumMember(Value = "mandatory")]
        Mandatory,
        [EnumMember(Value = "local")]
        Local,
    }
}
