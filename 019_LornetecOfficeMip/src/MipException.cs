using System;

namespace Lornetec.Office.Mip;

/// <summary>
/// Base class for all exceptions surfaced from the MIP protection layer.
/// </summary>
public abstract class MipException : Exception
{
    /// <summary>Initialises a <see cref="MipException"/> with no message.</summary>
    protected MipException()
    {
    }

    /// <summary>Initialises a <see cref="MipException"/> with the supplied <paramref name="message"/>.</summary>
    protected MipException(string message)
        : base(message)
    {
    }

    /// <summary>Initialises a <see cref="MipException"/> with a message and wrapped inner exception.</summary>
    protected MipException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
