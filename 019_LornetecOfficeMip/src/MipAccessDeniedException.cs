using System;

namespace Lornetec.Office.Mip;

/// <summary>
/// Raised when a Purview-protected file cannot be unprotected because the signed-in account lacks the
/// rights the file requires.
/// </summary>
public sealed class MipAccessDeniedException : MipException
{
    /// <summary>Initialises a <see cref="MipAccessDeniedException"/> with no message.</summary>
    public MipAccessDeniedException()
    {
    }

    /// <summary>Initialises a <see cref="MipAccessDeniedException"/> with the supplied <paramref name="message"/>.</summary>
    public MipAccessDeniedException(string message)
        : base(message)
    {
    }

    /// <summary>Initialises a <see cref="MipAccessDeniedException"/> with a message and wrapped inner exception.</summary>
    public MipAccessDeniedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>Initialises a <see cref="MipAccessDeniedException"/> carrying the file owner and missing right.</summary>
    /// <param name="message">User-facing message explaining why access was denied.</param>
    /// <param name="owner">Email of the file's protection owner. Null when unknown.</param>
    /// <param name="missingRight">Right the file requires (for example <c>OBJMODEL</c>). Null when unknown.</param>
    /// <param name="canView">True when the file grants <c>VIEW</c>.</param>
    /// <param name="innerException">Underlying exception from the MIP SDK, if any.</param>
    public MipAccessDeniedException(string message, string owner, string missingRight, bool canView, Exception innerException = null)
        : base(message, innerException)
    {
        // Any of these may be unknown: owner and missingRight stay null rather than empty, and
        // canView is false unless the caller sets it.
        Owner = owner;
        MissingRight = missingRight;
        // CanView lets callers tell a file the user can still open read-only apart from one they
        // cannot open at all, even though unprotecting failed in both cases.
        CanView = canView;
    }

    /// <summary>File owner's email. Null when not available.</summary>
    public string Owner { get; }

    /// <summary>Right the file requires that the caller lacked (for example <c>OBJMODEL</c>). Null when not available.</summary>
    public string MissingRight { get; }

    /// <summary>True when the file grants <c>VIEW</c>.</summary>
    public bool CanView { get; }
}
