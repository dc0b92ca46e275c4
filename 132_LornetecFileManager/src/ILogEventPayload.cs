/*
 * Carries a log message and its level; the enum level can never be null, so the ignore setting
 * never drops it.
 */
namespace Lornetec.FileManager;
using Newtonsoft.Json;
public interface ILogEventPayload
{
	[JsonProperty("level", NullValueHandling = NullValueHandling.Ignore)]
	ELogLevel Level { get; set; }
	[JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
	string Message { get; set; }
}
