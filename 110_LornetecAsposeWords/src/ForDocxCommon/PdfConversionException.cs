// Belongs to 022 (Lornetec.Docx.Common), where callers look for it (105, 110): kept here only until it
// is moved there; declared nowhere in the repository.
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
