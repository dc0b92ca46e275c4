/*
 * Newtonsoft.Json wrapper that maps the "docVersions" array onto a list of NetDocsDocumentVersion;
 * the list stays null when the field is absent.
 */
namespace Lornetec.Dms.NetDocuments.Models;

using Newtonsoft.Json;

public class DocumentVersionResponse
{
    [JsonProperty("docVersions")]
    public List<NetDocsDocumentVersion> DocVersions { get; set; } = default!;
}
