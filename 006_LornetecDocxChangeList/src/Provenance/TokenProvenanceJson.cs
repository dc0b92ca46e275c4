using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.Docx.ChangeList.Provenance;

/// <summary>
/// Stable JSON serialisation of a change list's token provenance, keyed by the review-script literal id
/// (<c>content-runs:2:4</c>, <c>image:rId7</c>, …) — durable across runs of the same input. Enum sources serialise
/// by name so the format is readable and stable.
/// </summary>
public static class TokenProvenanceJson
{
    /// <summary>
    /// Applied to both directions, so enums are written and read back by name rather than by
    /// number.
    /// </summary>
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        Converters = { new StringEnumConverter() },
    };

    /// <summary>Serialises id-literal → ordered source list to a single JSON object.</summary>
    public static string Serialize(IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> provenance)
        => JsonConvert.SerializeObject(provenance, Settings);

    /// <summary>Parses a provenance JSON object back to id-literal → ordered source list.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> Deserialize(string json)
    {
        // Deserialised as arrays, which already implement IReadOnlyList, so values are cast
        // without copying.
        var parsed = JsonConvert.DeserializeObject<Dictionary<string, TokenSource[]>>(json, Settings);
        // Null JSON parses to null, which becomes an empty map rather than a null return.
        return parsed is null
            ? new Dictionary<string, IReadOnlyList<TokenSource>>()
            : parsed.ToDictionary(kv => kv.Key, kv => (IReadOnlyList<TokenSource>)kv.Value);
    }
}
