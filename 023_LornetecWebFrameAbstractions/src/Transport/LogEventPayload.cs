#nullable enable

namespace Lornetec.WebFrame.Abstractions.Transport;

/// <summary>
/// Payload sent from the JS frontend to the host indicating a log line.
/// Not a <see cref="BridgeCommandAttribute"/> business command — structured transport payload.
/// </summary>
public class LogEventPayload
{
    /// <summary>
    /// Defaults keep the message non-null and the level at info when the page omits them.
    /// </summary>
    public string Message { get; set; } = "";
    public string Level { get; set; } = "info";
}
