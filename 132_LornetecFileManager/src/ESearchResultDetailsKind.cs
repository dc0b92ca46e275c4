/*
 * Kind tag for search-result details. Newtonsoft.Json writes it as the hyphenated string
 * "search-result", not as its number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESearchResultDetailsKind
    {
        [EnumMember(Value = "search-result")]
        SearchResult,
    }
}
