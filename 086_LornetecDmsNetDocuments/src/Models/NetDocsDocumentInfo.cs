/*
 * Newtonsoft.Json shape for document information, split into a location object and a
 * standard-attributes object. Location starts as an empty object with empty strings, so reading
 * its account or cabinet is null-safe. StandardAttributes and all of its reference-typed members
 * default to null until filled from JSON.
 */
namespace Lornetec.Dms.NetDocuments.Models;

using Newtonsoft.Json;

public class NetDocsDocumentInfo
{
    [JsonProperty("location")]
    public LocationObj Location { get; set; } = new();

    /// <summary>
    /// With no JsonProperty, Newtonsoft matches this property and its nested members by property
    /// name, case-insensitively on read. Unlike Location, it remains null when the JSON has no such
    /// field.
    /// </summary>
    public StandardAttributesObj StandardAttributes { get; set; } = default!;

    public class StandardAttributesObj
    {
        public string VersionLabel { get; set; } = default!;

        public DateTime Created { get; set; }

        public string CreatedBy { get; set; } = default!;

        public string CreatedByGuid { get; set; } = default!;

        public string EnvId { get; set; } = default!;

        public string Extension { get; set; } = default!;

        public string Id { get; set; } = default!;

        public int LatestVersionNumber { get; set; }

        public bool Locked { get; set; }

        public DateTime Modified { get; set; }

        public string ModifiedBy { get; set; } = default!;

        public string ModifiedByGuid { get; set; } = default!;

        public string Name { get; set; } = default!;

        public int OfficialVer { get; set; }

        public string OfficialVerName { get; set; } = default!;

        public long Size { get; set; }

        public long SyncMod { get; set; }

        public string Url { get; set; } = default!;

        public int Versions { get; set; }
    }

    public class LocationObj
    {
        [JsonProperty("account")]
        public string Account { get; set; } = "";

        [JsonProperty("cabinet")]
        public string Cabinet { get; set; } = "";
    }
}
