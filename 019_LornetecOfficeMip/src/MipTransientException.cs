using System;

namespace Lornetec.Office.Mip;

/// <summary>
/// Raised when Microsoft Purview can't be reached for a reason that's unlikely to resolve by re-prompting
/// sign-in (DNS / connectivity / SDK internal failure).
/// </summary>
public sealed class MipTransientException : MipException
{
    /// <summary>Initialises a <see cref="MipTransientException"/> with no message.</summary>
    public MipTransientException()
    {
    }

    /// <summary>Initialises a <see cref="MipTransientException"/> with the supplied <paramref name="message"/>.</summary>
    public MipTransientException(string message)
        : base(message)
    {
    }

    /// <summary>Initialises a <see cref="MipTransientException"/> with a message and wrapped inner exception.</summary>
    public MipTransientException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
