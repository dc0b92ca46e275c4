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
