/*
 * Reports a failed PDFium call, putting the method name, error kind, numeric code and description
 * into its message. A Stream read failure can be recorded ahead of time with
 * RegisterStreamReadError. The record is kept per thread, and the next exception constructed on
 * that same thread takes it over as StreamReadError and clears the slot. So the failure must be
 * registered on the thread that later builds the exception. A registration with no later exception
 * stays until the next construction on that thread.
 */
using System;
using System.IO;
using System.Threading;

namespace Lornetec.PDF.PDFium
{
    public class PDFiumMethodFailedException : Exception
    {
        /// <summary>
        /// Any exception other than IOException is wrapped in a new IOException with the original
        /// as its inner exception. A second registration before one is taken overwrites the first.
        /// </summary>
        public static void RegisterStreamReadError(Exception ex)
        {
            IOException readError;

            if (ex is IOException)
            {
                readError = (IOException)ex;
            }
            else
            {
                readError = new IOException("Unable to read from Stream.", ex);
            }

            _pendingStreamReadError.Value = readError;
        }

        /// <summary>
        /// Returns null if nothing was registered. The finally block clears the slot even as the
        /// value is returned, so each registered error is attached to at most one exception.
        /// </summary>
        private static IOException TakeStreamReadError()
        {
            try
            {
                return _pendingStreamReadError.Value;
            }
            finally
            {
                _pendingStreamReadError.Value = null;
            }
        }

        /// <summary>
        /// Thread-local storage keeps an error registered on one thread from attaching to an
        /// exception built on another.
        /// </summary>
        private static readonly ThreadLocal<IOException> _pendingStreamReadError;

        static PDFiumMethodFailedException()
        {
            _pendingStreamReadError = new ThreadLocal<IOException>();
        }

        /// <summary>
        /// A stream read error registered on this thread during the failed call (see
        /// <see cref="RegisterStreamReadError"/>) is taken over as <see cref="StreamReadError"/>.
        /// </summary>
        public PDFiumMethodFailedException(string methodName, PdfiumErrorKind pdfiumError, int errorCode, string description)
            : base($"PDFium method `{methodName}` failed ({pdfiumError}, error code {errorCode}): {description}")
        {
            _methodName = methodName;
            _pdfiumError = pdfiumError;
            _errorCode = errorCode;
            _description = description;
            _streamReadError = TakeStreamReadError();
        }

        public string MethodName => _methodName;
        private readonly string _methodName;

        public PdfiumErrorKind PdfiumError => _pdfiumError;
        private readonly PdfiumErrorKind _pdfiumError;

        public int ErrorCode => _errorCode;
        private readonly int _errorCode;

        public string Description => _description;
        private readonly string _description;

        public IOException StreamReadError => _streamReadError;
        private readonly IOException _streamReadError;
    }
}
