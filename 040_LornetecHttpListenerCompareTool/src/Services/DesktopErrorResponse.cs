/*
 * Defines the JSON error body of the desktop compare listener: a flag, a code, a message and a
 * nested details object, with System.Text.Json mapping each property to the snake_case key in its
 * attribute. DesktopErrorDetails carries paired older/newer fields, one for each of the two
 * compared files.
 */
using System.Text.Json.Serialization;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// Error body returned by the desktop compare listener.
/// </summary>
public class DesktopErrorResponse
{
    [JsonPropertyName("error")]
    public bool Error
    {
        get;
        set;
    }

    [JsonPropertyName("error_code")]
    public string ErrorCode
    {
        get;
        set;
    }

    [JsonPropertyName("error_message")]
    public string ErrorMessage
    {
        get;
        set;
    }

    /// <summary>
    /// Holds the nested details object; it serializes under "error_details".
    /// </summary>
    [JsonPropertyName("error_details")]
    public DesktopErrorDetails ErrorDetails
    {
        get;
        set;
    }
}

/// <summary>
/// Optional context attached to a desktop error response, e.g. which compare side is
/// password-protected.
/// </summary>
public class DesktopErrorDetails
{
    /// <summary>
    /// The details flags are nullable bools, so an unset flag serializes as null instead of reading
    /// as false.
    /// </summary>
    [JsonPropertyName("older_needs_password")]
    public bool? OlderNeedsPassword
    {
        get;
        set;
    }

    [JsonPropertyName("newer_needs_password")]
    public bool? NewerNeedsPassword
    {
        get;
        set;
    }

    [JsonPropertyName("older_file_name")]
    public string OlderFileName
    {
        get;
        set;
    }

    [JsonPropertyName("newer_file_name")]
    public string NewerFileName
    {
        get;
        set;
    }

    [JsonPropertyName("older_is_protected")]
    public bool? OlderIsProtected
    {
        get;
        set;
    }

    [JsonPropertyName("newer_is_protected")]
    public bool? NewerIsProtected
    {
        get;
        set;
    }

    [JsonPropertyName("owner")]
    public string Owner
    {
        get;
        set;
    }

    [JsonPropertyName("can_view")]
    public bool? CanView
    {
        get;
        set;
    }
}
