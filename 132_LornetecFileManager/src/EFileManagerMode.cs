/*
 * Modes carried in IFileManagerConfig.Mode. The string enum converter uses each EnumMember value,
 * so SelectFolder travels as "select-folder".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFileManagerMode
    {
        [EnumMember(Value = "select")]
        Select,
        [EnumMember(Value = "save")]
        Save,
        [EnumMember(Value = "select-folder")]
        SelectFolder,
    }
}
