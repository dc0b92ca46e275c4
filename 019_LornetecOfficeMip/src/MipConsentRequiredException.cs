using System;

namespace Lornetec.Office.Mip;

/// <summary>
/// Raised when Microsoft Purview operations cannot proceed because the app has not been consented
/// in the tenant that issued the user's token.
/// </summary>
public sealed class MipConsentRequiredException : MipException
{
    /// <summary>Initialises a <see cref="MipConsentRequiredException"/> with no message.</summary>
    public MipConsentRequiredException()
    {
    }

    /// <summary>Initialises a <see cref="MipConsentRequiredException"/> with the supplied <paramref name="message"/>.</summary>
    public MipConsentRequiredException(string message)
        : base(message)
    {
    }

    /// <summary>Initialises a <see cref="MipConsentRequiredException"/> with a message and wrapped inner exception.</summary>
    public MipConsentRequiredException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
