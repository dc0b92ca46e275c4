/*
 * Workspace record deserialized from the id, name, description and custom1/custom2 keys along with
 * their descriptions; Id and Name default to empty strings, the other strings to null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Lornetec.Json;

namespace Lornetec.Dms.Imanage.Rest;

public sealed class WorkspaceInfo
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

    [JsonProperty("description")]
    public string Description
    {
        get;
        set;
    }

    [JsonProperty("custom1")]
    public string Custom1
    {
        get;
        set;
    }

    [JsonProperty("custom2")]
    public string Custom2
    {
        get;
        set;
    }

    [JsonProperty("custom1_description")]
    public string Custom1Description
    {
        get;
        set;
    }

    [JsonProperty("custom2_description")]
    public string Custom2Description
    {
        get;
        set;
    }

    /// <summary>
    /// JsonIgnore keeps this out of serialization in both directions, so it stays null unless set
    /// in code.
    /// </summary>
    [JsonIgnore]
    public DateTimeOffset? EditDate
    {
        get;
        set;
    }

    /// <summary>
    /// Also ignored by JSON; it starts as an empty dictionary rather than null.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyDictionary<string, object> Custom
    {
        get;
        set;
    } = new Dictionary<string, object>();
}
