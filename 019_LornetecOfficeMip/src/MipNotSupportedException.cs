using System;

namespace Lornetec.Office.Mip;

/// <summary>
/// Raised when an operation cannot be performed because MIP / Purview protection isn't available
/// (e.g. unsupported file type) or the service call failed irrecoverably.
/// </summary>
public class MipNotSupportedException : MipException
{
    /// <summary>Initialises a <see cref="MipNotSupportedException"/> with no message.</summary>
    public MipNotSupportedException()
    {
    }

    /// <summary>Initialises a <see cref="MipNotSupportedException"/> with the supplied <paramref name="message"/>.</summary>
    public MipNotSupportedException(string message)
        : base(message)
    {
    }

    /// <summary>Initialises a <see cref="MipNotSupportedException"/> with a message and wrapped inner exception.</summary>
    public MipNotSupportedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
