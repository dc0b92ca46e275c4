/*
 * Library record bound to the id, alias and status JSON keys; each property starts as an empty
 * string, not null, when its key is absent.
 */
using Newtonsoft.Json;
using Lornetec.Json;

namespace Lornetec.Dms.Imanage.Rest;

public sealed class LibraryInfo
{
    [JsonProperty("id")]
    public string Id
    {
        get;
        set;
    } = "";

    [JsonProperty("alias")]
    public string Alias
    {
        get;
        set;
    } = "";

    [JsonProperty("status")]
    public string Status
    {
        get;
        set;
    } = "";
}
