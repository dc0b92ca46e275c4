/*
 * Defines an abstract base exception for qpdf errors plus sealed subclasses for password,
 * unsupported-feature and internal failures; each constructor only passes its message to
 * System.Exception.
 */
using Lornetec.PDF.Common;


namespace Lornetec.PDF.Qpdf;


public abstract class QPdfException : System.Exception
{
    public QPdfException(string message): base(message) { }
}

public sealed class QPdfPasswordException : QPdfException
{
    public QPdfPasswordException(string message): base(message) { }
}

public sealed class QPdfUnsupportedException : QPdfException
{
    public QPdfUnsupportedException(string message): base(message) { }
}

public sealed class QPdfInternalError : QPdfException
{
    public QPdfInternalError(string message): base(message) { }
}
