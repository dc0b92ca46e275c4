/*
 * Newtonsoft.Json shapes for a document's ancestors reply: the document's ids and number, a list
 * of ancestor id/type pairs, and access and checksum fields. String and list properties start
 * empty, so a field missing from the JSON leaves them non-null.
 */
namespace Lornetec.Dms.NetDocuments.Models;

using Newtonsoft.Json;

public class DocumentAncestorsResponse
{
    [JsonProperty("DocId")]
    public string DocId { get; set; } = "";

    [JsonProperty("EnvId")]
    public string EnvId { get; set; } = "";

    [JsonProperty("DocNum")]
    public int DocNum { get; set; }

    [JsonProperty("Ancestors")]
    public List<Ancestor> Ancestors { get; set; } = new List<Ancestor>();

    [JsonProperty("LimitAccess")]
    public bool LimitAccess { get; set; }

    [JsonProperty("Checksum")]
    public string Checksum { get; set; } = "";

    [JsonProperty("ChecksumAlgorithm")]
    public string ChecksumAlgorithm { get; set; } = "";
}

public class Ancestor
{
    [JsonProperty("Id")]
    public string Id { get; set; } = "";

    [JsonProperty("Type")]
    public string Type { get; set; } = "";
}
