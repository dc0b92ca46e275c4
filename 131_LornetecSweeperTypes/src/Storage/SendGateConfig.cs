namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Send gate configuration for a single context (global or a named profile).
/// Each action carries its own behavior.
/// </summary>
public record SendGateConfig {
    /// <summary>
    /// Sentinel value meaning this action takes its behavior from elsewhere rather than setting its
    /// own.
    /// </summary>
    public const string Inherit = "inherit";

    /// <summary>
    /// Plain strings, so any value deserializes; the defaults are block, allow and prompt.
    /// </summary>
    public string NotFinishedCleaning { get; init; } = "block";
    public string UnsupportedFile { get; init; } = "allow";
    public string TrackedChangesDetected { get; init; } = "prompt";
    /// <summary>
    /// Protected files default to the inherit sentinel rather than a concrete behavior.
    /// </summary>
    public string ProtectedFile { get; init; } = Inherit;
}
