using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Writes and reads every enum without its own converter as its camelCase member name.
/// </summary>
public sealed class CamelCaseEnumConverter : JsonStringEnumConverter
{
    public CamelCaseEnumConverter() : base(JsonNamingPolicy.CamelCase)
    {
    }
}
