/*
 * Server reply to a validation request. Current is null when the JSON leaves out "current".
 */
using Newtonsoft.Json;

namespace Lornetec.Licensing
{
	public class ValidateActivationResponse
	{
		[JsonProperty("current")]
		public bool? Current { get; set; }
	}
}
