/*
 * Defines the types System.Text.Json fills from the desktop side's error JSON, mapping its
 * snake_case field names onto properties. DesktopErrorResponse holds the error flag, code and
 * message and nests DesktopErrorDetails. DesktopPasswordException exposes a read-only
 * StandardError model.
 */
using System.Text.Json.Serialization;
using Lornetec.HttpListener.Models;

namespace Lornetec.HttpListener.Services
{
    public class DesktopPasswordException : System.Exception
    {
        public Lornetec.HttpListener.Models.StandardError StandardError { get; }
    }

    // These classes mirror the structure of the JSON output from ElraVan for errors.

    public class DesktopErrorResponse
    {
        [JsonPropertyName("error")]
        public bool Error { get; set; }

        [JsonPropertyName("error_code")]
        public string ErrorCode { get; set; }

        [JsonPropertyName("error_message")]
        public string ErrorMessage { get; set; }

        [JsonPropertyName("error_details")]
        public DesktopErrorDetails ErrorDetails { get; set; }
    }

    /// <summary>
    /// The nullable flags let a password flag missing from the JSON (null) be told apart from an
    /// explicit false, separately for the older and newer file.
    /// </summary>
    public class DesktopErrorDetails
    {
        [JsonPropertyName("older_needs_password")]
        public bool? OlderNeedsPassword { get; set; }

        [JsonPropertyName("newer_needs_password")]
        public bool? NewerNeedsPassword { get; set; }

        [JsonPropertyName("older_file_name")]
        public string OlderFileName { get; set; }

        [JsonPropertyName("newer_file_name")]
        public string NewerFileName { get; set; }
    }
}
