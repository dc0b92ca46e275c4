/*
 * Validation reply. Current stays null when "current" is absent.
 */
using Newtonsoft.Json;

namespace Lornetec.Licensing.Activation.Server;

internal sealed class ValidateActivationResponse
{
    [JsonProperty("current")]
    public bool? Current { get; set; }
    
}
