using System.Text.Json.Serialization;
using Lornetec.HttpListener.CompareTool.Services;

namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Details for MIP (Microsoft Information Protection) desktop error responses.
/// </summary>
public class MipErrorDetails
{
    /// <summary>
    /// The specific MIP error code (e.g., "MIP_SIGN_IN_REQUIRED").
    /// </summary>
    [JsonPropertyName("error_code")]
    public string ErrorCode { get; set; } = "";

    /// <summary>
    /// Whether the older (original) file is protected by MIP.
    /// </summary>
    [JsonPropertyName("older_is_protected")]
    public bool? OlderIsProtected { get; set; }

    /// <summary>
    /// Whether the newer (modified) file is protected by MIP.
    /// </summary>
    [JsonPropertyName("newer_is_protected")]
    public bool? NewerIsProtected { get; set; }

    /// <summary>
    /// Name of the older file.
    /// </summary>
    [JsonPropertyName("older_file_name")]
    public string? OlderFileName { get; set; }

    /// <summary>
    /// Name of the newer file.
    /// </summary>
    [JsonPropertyName("newer_file_name")]
    public string? NewerFileName { get; set; }

    /// <summary>
    /// File owner information.
    /// </summary>
    [JsonPropertyName("owner")]
    public string? Owner { get; set; }

    /// <summary>
    /// Whether the user has permission to view the file.
    /// </summary>
    [JsonPropertyName("can_view")]
    public bool? CanView { get; set; }

    /// <summary>
    /// Creates MipErrorDetails from a DesktopErrorResponse.
    /// </summary>
    public static MipErrorDetails FromDesktopError(DesktopErrorResponse errorResponse)
    {
        // The incoming error details may be absent; every field read below goes through a
        // null-conditional so a bare error code still yields a usable object.
        var details = errorResponse.ErrorDetails;
        // Protection flags fall back to false when details are missing, so they are never null
        // here, while names, owner and view rights stay null and are left for the client to treat
        // as unknown.
        return new MipErrorDetails
        {
            ErrorCode = errorResponse.ErrorCode ?? "",
            OlderIsProtected = details?.OlderIsProtected ?? false,
            NewerIsProtected = details?.NewerIsProtected ?? false,
            OlderFileName = details?.OlderFileName,
            NewerFileName = details?.NewerFileName,
            Owner = details?.Owner,
            CanView = details?.CanView
        };
    }
}

/// <summary>
/// Known MIP error codes.
/// </summary>
public static class MipErrorCodes
{
    /// <summary>
    /// User is not signed in - MIP sign-in required.
    /// </summary>
    public const string SignInRequired = "MIP_SIGN_IN_REQUIRED";

    /// <summary>
    /// User consent required for MIP access.
    /// </summary>
    public const string ConsentRequired = "MIP_CONSENT_REQUIRED";

    /// <summary>
    /// MIP access denied.
    /// </summary>
    public const string AccessDenied = "MIP_ACCESS_DENIED";

    /// <summary>
    /// MIP error was transient.
    /// </summary>
    public const string Transient = "MIP_TRANSIENT";

    /// <summary>
    /// MIP not supported.
    /// </summary>
    public const string Unsupported = "MIP_UNSUPPORTED";

    /// <summary>
    /// Check if an error code is a MIP-related error code.
    /// </summary>
    public static bool IsMipErrorCode(string errorCode)
    {
        // Matching is exact and case-sensitive against the five constants; a null or differently
        // cased code returns false, so callers should pass the code exactly as received.
        return errorCode is SignInRequired or ConsentRequired or AccessDenied or Transient or Unsupported;
    }
}
