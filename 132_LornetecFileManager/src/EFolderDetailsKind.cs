/*
 * Kind tag for IFolderDetails, which Newtonsoft.Json writes and reads as "folder" rather than as a
 * number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFolderDetailsKind
    {
        [EnumMember(Value = "folder")]
        Folder,
    }
}
