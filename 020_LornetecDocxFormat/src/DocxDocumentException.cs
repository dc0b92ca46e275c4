/*
 * Exception type raised by the DOCX part code, for example when a non-editable document is edited
 * or a relationship id names no part.
 */
using System;

namespace Lornetec.Docx.Format
{
    public class DocxDocumentException : Exception
    {
        public DocxDocumentException()
        {
        }

        public DocxDocumentException(string message)
            : base(message)
        {
        }

        public DocxDocumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
