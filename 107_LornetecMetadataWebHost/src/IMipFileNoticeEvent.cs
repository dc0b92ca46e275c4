/*
 * Carries a notice for one file, keyed by a handle string, with Detected and SigningIn flags and
 * an optional DecryptedAs name.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Both flags are non-nullable bools and are always written, while Handle and DecryptedAs drop
    /// out of the JSON when null.
    /// </summary>
    public interface IMipFileNoticeEvent
    {
        //	"handle": string,
	[JsonProperty("handle", NullValueHandling = NullValueHandling.Ignore)]
	string ? Handle { get; set; }
	//	"detected": boolean,
	[JsonProperty("detected", NullValueHandling = NullValueHandling.Ignore)]
	bool Detected { get; set; }
	//	"decryptedAs": string | null,
	[JsonProperty("decryptedAs", NullValueHandling = NullValueHandling.Ignore)]
	string ? DecryptedAs { get; set; }
	//	"signingIn": boolean,
	[JsonProperty("signingIn", NullValueHandling = NullValueHandling.Ignore)]
	bool SigningIn { get; set; }
}
}
