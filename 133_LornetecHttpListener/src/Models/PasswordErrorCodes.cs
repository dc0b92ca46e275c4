/*
 * Holds password-related error codes for clients. Each string equals its constant's own name
 * through nameof, so renaming a constant changes the code clients receive.
 */
namespace Lornetec.HttpListener.Models;

/// <summary>
/// Specific password-related error codes for client-side handling.
/// </summary>
public static class PasswordErrorCodes
{
    public const string PASSWORD_REQUIRED = nameof(PASSWORD_REQUIRED);
    public const string INCORRECT_PASSWORD = nameof(INCORRECT_PASSWORD);
    public const string PASSWORD_UNSUPPORTED = nameof(PASSWORD_UNSUPPORTED);
    public const string PASSWORD_TOO_LONG = nameof(PASSWORD_TOO_LONG);
    public const string TEMPORARY_ERROR = nameof(TEMPORARY_ERROR);
    public const string UNSUPPORTED_FORMAT = nameof(UNSUPPORTED_FORMAT);
    public const string CORRUPT_DOCUMENT = nameof(CORRUPT_DOCUMENT);
    public const string IO_ERROR = nameof(IO_ERROR);
    /// <summary>
    /// Holds the same string as ErrorCategories.TOKEN_EXPIRED, so the two compare equal.
    /// </summary>
    public const string TOKEN_EXPIRED = nameof(TOKEN_EXPIRED);
}
