/*
 * Pairs a Password string with a Path held as a list of strings, the same list shape that
 * IPolicyOverrideDto and IScanEntriesDto use.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IPasswordDto
    {
        //	"path": string[],
	[JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
	List<string> Path { get; set; }
	//	"password": string,
	[JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
	string ? Password { get; set; }
}
}
