/*
 * Exception subclass whose only constructor passes a message to the base.
 */
using System;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public class CyclicGraphException : Exception
    {
        public CyclicGraphException(string message): base(message)
        {
        }
    }
}
