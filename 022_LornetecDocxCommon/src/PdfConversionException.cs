using System;

namespace Lornetec.Docx.Common
{
    /// <summary>
    /// A conversion to PDF failed for a reason other than a wrong password or a cancellation.
    /// </summary>
    public class PdfConversionException : Exception
    {
        public PdfConversionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
