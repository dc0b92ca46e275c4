/*
 * Optional sub-classification for IFolderDetails.SubKind, exchanged as lowercase hyphenated
 * strings. The JSON comes from the EnumMember values, so renaming a member leaves the wire format
 * unchanged, but editing a Value changes it.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFolderDetailsSubKind
    {
        [EnumMember(Value = "collection")]
        Collection,
        [EnumMember(Value = "drive")]
        Drive,
        [EnumMember(Value = "shared")]
        Shared,
        [EnumMember(Value = "bookmarked")]
        Bookmarked,
        [EnumMember(Value = "recent")]
        Recent,
        [EnumMember(Value = "locally-synced")]
        LocallySynced,
        [EnumMember(Value = "container")]
        Container,
    }
}
