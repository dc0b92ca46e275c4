using System;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Thrown when an admin-asserted profile cannot be safely applied.
/// </summary>
public class AdminProfileImportException : Exception
{
    /// <summary>
    /// For admin-supplied profiles that are rejected instead of applied.
    /// </summary>
    public AdminProfileImportException(string message) : base(message) { }

    public AdminProfileImportException(string message, Exception inner) : base(message, inner) { }
}
