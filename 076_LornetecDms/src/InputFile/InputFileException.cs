using System;

namespace Lornetec.Dms.InputFile;

/// <summary>
/// A failure to select, resolve or load an input file, carrying a message meant for the user.
/// </summary>
public class InputFileException : Exception
{
    public InputFileException(string message)
        : base(message)
    {
    }

    public InputFileException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
