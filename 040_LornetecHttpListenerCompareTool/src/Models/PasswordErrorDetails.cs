using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Details for password-protected document errors.
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public class PasswordErrorDetails
{
    /// <summary>
    /// The error code (e.g. "PASSWORD_REQUIRED" or "INCORRECT_PASSWORD").
    /// </summary>
    [JsonProperty("error_code")]
    public string ErrorCode { get; set; } = "";

    /// <summary>
    /// Whether the older (original) file needs a password.
    /// </summary>
    [JsonProperty("older_needs_password")]
    public bool? OlderNeedsPassword { get; set; }

    /// <summary>
    /// Whether the newer (modified) file needs a password.
    /// </summary>
    [JsonProperty("newer_needs_password")]
    public bool? NewerNeedsPassword { get; set; }

    /// <summary>
    /// Name of the older file.
    /// </summary>
    [JsonProperty("older_file_name", NullValueHandling = NullValueHandling.Ignore)]
    public string? OlderFileName { get; set; }

    /// <summary>
    /// Name of the newer file.
    /// </summary>
    [JsonProperty("newer_file_name", NullValueHandling = NullValueHandling.Ignore)]
    public string? NewerFileName { get; set; }

    /// <summary>
    /// Server-side token identifying the uploaded older file.
    /// </summary>
    [JsonProperty("older_token", NullValueHandling = NullValueHandling.Ignore)]
    public string? OlderToken { get; set; }

    /// <summary>
    /// Server-side token identifying the uploaded newer file.
    /// </summary>
    [JsonProperty("newer_token", NullValueHandling = NullValueHandling.Ignore)]
    public string? NewerToken { get; set; }

    /// <summary>
    /// External path to the older file (alternative to token).
    /// </summary>
    [JsonProperty("older_path", NullValueHandling = NullValueHandling.Ignore)]
    public string? OlderPath { get; set; }

    /// <summary>
    /// External path to the newer file (alternative to token).
    /// </summary>
    [JsonProperty("newer_path", NullValueHandling = NullValueHandling.Ignore)]
    public string? NewerPath { get; set; }

    /// <summary>
    /// Creates a PasswordRequired error with the given details.
    /// </summary>
    public static PasswordErrorDetails CreatePasswordRequired(
        bool olderNeedsPassword,
        bool newerNeedsPassword,
        string? olderFileName = null,
        string? newerFileName = null)
    {
        // The code string here has to match what clients test for, because no constant class backs
        // it. Both flags are always set, even when false, so the reply says which side needs a
        // password.
        return new PasswordErrorDetails
        {
            ErrorCode = "PASSWORD_REQUIRED",
            OlderNeedsPassword = olderNeedsPassword,
            NewerNeedsPassword = newerNeedsPassword,
            OlderFileName = olderFileName,
            NewerFileName = newerFileName
        };
    }

    /// <summary>
    /// Creates an IncorrectPassword error with the given details.
    /// </summary>
    public static PasswordErrorDetails CreateIncorrectPassword(
        bool olderNeedsPassword,
        bool newerNeedsPassword,
        string? olderFileName = null,
        string? newerFileName = null)
    {
        // Same shape as the password-required case so clients can reuse one handler. Only the
        // error code differs, and it tells the client that a password was given but rejected.
        return new PasswordErrorDetails
        {
            ErrorCode = "INCORRECT_PASSWORD",
            OlderNeedsPassword = olderNeedsPassword,
            NewerNeedsPassword = newerNeedsPassword,
            OlderFileName = olderFileName,
            NewerFileName = newerFileName
        };
    }
}
