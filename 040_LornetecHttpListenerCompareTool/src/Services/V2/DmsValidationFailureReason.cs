namespace Lornetec.HttpListener.CompareTool.Services.V2;

/// <summary>
/// Outcome of validating one URL against the DMS.
/// </summary>
public enum DmsValidationFailureReason
{
    Ok,
    NotDms,
    Unknown,
    Error
}

/// <summary>
/// Extension methods for DmsValidationFailureReason to convert to API-friendly strings.
/// </summary>
public static class DmsValidationFailureReasonExtensions
{
    /// <summary>
    /// Converts the reason to API-friendly lowercase underscore format.
    /// </summary>
    public static string ToApiString(this DmsValidationFailureReason reason)
    {
        // NotDms is mapped explicitly because the fallback would give "notdms". Any unlisted value
        // falls back to its lowercased name with no underscores.
        return reason switch
        {
            DmsValidationFailureReason.Ok => "ok",
            DmsValidationFailureReason.NotDms => "not_dms",
            DmsValidationFailureReason.Unknown => "unknown",
            DmsValidationFailureReason.Error => "error",
            _ => reason.ToString().ToLowerInvariant()
        };
    }
}
