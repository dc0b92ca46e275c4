namespace Lornetec.HttpListener.Models;

/// <summary>
/// Error categories used by API layer for client-side error handling.
/// </summary>
public static class ErrorCategories
{
    /// <summary>
    /// nameof makes each value equal its constant's name, so renaming a constant changes the string
    /// clients receive.
    /// </summary>
    public const string CONNECTION = nameof(CONNECTION);
    public const string VALIDATION = nameof(VALIDATION);
    public const string PERMISSION = nameof(PERMISSION);
    public const string FILE_OPERATION = nameof(FILE_OPERATION);
    public const string API_ERROR = nameof(API_ERROR);
    public const string TOKEN_EXPIRED = nameof(TOKEN_EXPIRED);
    public const string UNKNOWN = nameof(UNKNOWN);
}
