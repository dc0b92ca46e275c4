/*
 * Holds a document number and folder id, serialized as "document" and "folder".
 */
namespace ImanageModels;

using Newtonsoft.Json;

internal class DocumentReference
{
    [JsonProperty("document")]
    public int DocumentNumber { get; init; }

    [JsonProperty("folder")]
    public int FolderId { get; init; }
}
