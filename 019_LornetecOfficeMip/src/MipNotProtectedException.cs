using System;

namespace Lornetec.Office.Mip;

/// <summary>
/// Raised when removal of Purview protection is requested on a file that is not protected.
/// </summary>
public sealed class MipNotProtectedException : MipNotSupportedException
{
    /// <summary>Initialises a <see cref="MipNotProtectedException"/> with no message.</summary>
    public MipNotProtectedException()
    {
    }

    /// <summary>Initialises a <see cref="MipNotProtectedException"/> with the supplied <paramref name="message"/>.</summary>
    public MipNotProtectedException(string message)
        : base(message)
    {
    }

    /// <summary>Initialises a <see cref="MipNotProtectedException"/> with a message and wrapped inner exception.</summary>
    public MipNotProtectedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
