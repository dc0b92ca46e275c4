/*
 * Enumerates repeated-character styles; the StringEnumConverter makes Json.NET write each one as a
 * string, using the lowercase EnumMember value such as "dots" instead of the member name.
 */
namespace Lornetec.PDF.Compare.Changes;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

[JsonConverter(typeof(StringEnumConverter))]
public enum RepeatingChars
{
    [System.Runtime.Serialization.EnumMember(Value = "none")] None,
    [System.Runtime.Serialization.EnumMember(Value = "dots")] Dots,
    [System.Runtime.Serialization.EnumMember(Value = "dashes")] Dashes,
    [System.Runtime.Serialization.EnumMember(Value = "underscores")] Underscores
}
