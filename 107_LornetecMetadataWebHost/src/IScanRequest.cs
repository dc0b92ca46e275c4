/*
 * Identifies one item by a handle and a Path, with an optional IPasswordResolverDto; this Path is
 * a single string, unlike the string-list paths in IScanEntriesDto.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    public interface IScanRequest
    {
        //	"handle": string,
	[JsonProperty("handle", NullValueHandling = NullValueHandling.Ignore)]
	string ? Handle { get; set; }
	//	"path": string,
	[JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
	string ? Path { get; set; }
	//	"passwords": IPasswordResolver
	[JsonProperty("passwords", NullValueHandling = NullValueHandling.Ignore)]
	IPasswordResolverDto ? Passwords { get; set; }
}
}
