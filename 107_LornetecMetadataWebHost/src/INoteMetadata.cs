/*
 * Describes one note by its ENoteMetadataKind, an author and a date.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Date is held as a plain string rather than a parsed date; Author and Date drop out of the
    /// JSON when null.
    /// </summary>
    public interface INoteMetadata
    {
        //	"kind": "ENoteMetadataKind",
	[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
	ENoteMetadataKind Kind { get; set; }
	//	"author": string,
	[JsonProperty("author", NullValueHandling = NullValueHandling.Ignore)]
	string ? Author { get; set; }
	//	"date": (Date|string),
	[JsonProperty("date", NullValueHandling = NullValueHandling.Ignore)]
	string ? Date { get; set; }
}
}
