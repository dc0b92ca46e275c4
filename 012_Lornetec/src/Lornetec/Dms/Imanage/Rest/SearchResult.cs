/*
 * One search hit, deserialized by Newtonsoft.Json from explicitly named keys; string properties
 * default to empty strings when a key is absent, while DocumentNumber and Version default to zero.
 */
using Newtonsoft.Json;
using Lornetec.Json;

namespace Lornetec.Dms.Imanage.Rest;

public sealed class SearchResult
{
    /// <summary>
    /// Held as a long, while the document info interface exposes DocumentNumber as an int.
    /// </summary>
    [JsonProperty("document_number")]
    public long DocumentNumber
    {
        get;
        set;
    }

    [JsonProperty("version")]
    public int Version
    {
        get;
        set;
    }

    [JsonProperty("name")]
    public string Name
    {
        get;
        set;
    } = "";

    [JsonProperty("extension")]
    public string Extension
    {
        get;
        set;
    } = "";

    /// <summary>
    /// Kept as the raw string from the response; no date parsing happens here.
    /// </summary>
    [JsonProperty("edit_date")]
    public string EditDate
    {
        get;
        set;
    } = "";

    [JsonProperty("author")]
    public string Author
    {
        get;
        set;
    } = "";

    [JsonProperty("author_description")]
    public string AuthorDescription
    {
        get;
        set;
    } = "";

    [JsonProperty("class")]
    public string Class
    {
        get;
        set;
    } = "";

    [JsonProperty("database")]
    public string Database
    {
        get;
        set;
    } = "";

    [JsonProperty("id")]
    public string Id
    {
        get;
        set;
    } = "";
}
