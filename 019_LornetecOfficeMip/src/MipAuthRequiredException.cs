using System;

namespace Lornetec.Office.Mip;

/// <summary>
/// Raised when Microsoft Purview operations fail because the user needs to sign in again.
/// Unrelated to the rights granted on a file; see <see cref="MipAccessDeniedException"/> for those.
/// </summary>
public sealed class MipAuthRequiredException : MipException
{
    /// <summary>Initialises a <see cref="MipAuthRequiredException"/> with no message.</summary>
    public MipAuthRequiredException()
    {
    }

    /// <summary>Initialises a <see cref="MipAuthRequiredException"/> with the supplied <paramref name="message"/>.</summary>
    public MipAuthRequiredException(string message)
        : base(message)
    {
    }

    /// <summary>Initialises a <see cref="MipAuthRequiredException"/> with a message and wrapped inner exception.</summary>
    public MipAuthRequiredException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>True when the underlying authentication failure was not classified further.</summary>
    public bool IsUnclassified { get; init; }
}
