using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Dms.Imanage.Rest;

/// <summary>
/// Workspace Information
/// </summary>
public sealed class WorkspaceChildInfo
{
    [JsonProperty("id")]
    public string Id
    {
        get;
        set;
    } = "";

    [JsonProperty("name")]
    public string Name
    {
        get;
        set;
    } = "";

    /// <summary>
    /// The workspace type.
    /// Can be "Workspace", "Search", "Integration", "Saved Search", etc.
    /// </summary>
    [JsonProperty("wstype")]
    public string WsType
    {
        get;
        set;
    }

    /// <summary>
    /// The folder type.
    /// Can be "Workspace", "Search", "Integration", "Saved Search", etc.
    /// </summary>
    [JsonProperty("folder_type")]
    public string FolderType
    {
        get;
        set;
    }

    /// <summary>
    /// Whether or not this entry actually takes documents (DOCS, EMAIL, i.e. not a search of another type).
    /// </summary>
    public bool TakesDocuments => !(WsType?.Contains("search", System.StringComparison.OrdinalIgnoreCase) == true || FolderType?.Contains("search", System.StringComparison.OrdinalIgnoreCase) == true);
}
