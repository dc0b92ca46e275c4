/*
 * Single-member kind tag written and read in JSON as "version" through the string enum converter.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EVersionDetailsKind
    {
        [EnumMember(Value = "version")]
        Version,
    }
}
