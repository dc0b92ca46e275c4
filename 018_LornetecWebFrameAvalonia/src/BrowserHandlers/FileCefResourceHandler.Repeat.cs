/*
 * Streams one local file as a CEF resource response. Open opens the file and records its length,
 * GetResponseHeaders reports that length with status 200 and the given MIME type, and CEF then
 * calls Skip and Read until Read returns false at end of file. Cancel and Dispose close the
 * stream. The legacy ProcessRequest and ReadResponse entries always answer false.
 */
using System;
using System.IO;
using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers
{
    /// <summary>
    /// <see cref="CefResourceHandler"/> backed by a local file, served over a custom scheme.
    /// CEF keeps legacy <c>ProcessRequest</c>/<c>ReadResponse</c> entries alongside the current
    /// <c>Open</c>/<c>Read</c> contract.
    /// </summary>
    public sealed class FileCefResourceHandler : CefResourceHandler, IDisposable
    {
        private readonly string _filePath;
        private readonly string _mimeType;
        private FileStream? _stream;
        /// <summary>
        /// Byte count captured in Open; GetResponseHeaders reports it and Skip clamps against it.
        /// It stays 0 if the open failed.
        /// </summary>
        private long _length;

        public FileCefResourceHandler(string filePath, string mimeType)
        {
            _filePath = filePath;
            _mimeType = mimeType;
        }

        /// <summary>Opens the file and prepares it to be returned.</summary>
        protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            try
            {
                _stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                _length = _stream.Length;
                handleRequest = true;
                return true;
            }
            catch
            {
                // Setting handleRequest to true while returning false makes CEF fail the request
                // at once instead of waiting on the callback.
                handleRequest = true;
                return false;
            }
        }

        /// <summary>
        /// Legacy entry point; unused since <see cref="Open"/> handles the request.
        /// </summary>
        [Obsolete("Superseded by Open; CefGlue keeps it for the legacy resource-handler contract.")]
        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            return false;
        }

        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string? redirectUrl)
        {
            response.MimeType = _mimeType;
            response.Status = 200;
            response.StatusText = "OK";
            responseLength = _length;
            redirectUrl = null;
        }

        protected override bool Skip(long bytesToSkip, out long bytesSkipped, CefResourceSkipCallback callback)
        {
            // The stream is null before a successful Open or after Cancel; returning false with
            // nothing skipped fails the skip.
            if (_stream == null)
            {
                bytesSkipped = 0;
                return false;
            }
            // Clamps to the bytes left: with length 1000 and position 900, a request to skip 500
            // moves 100 and reports 100 skipped.
            var remaining = Math.Min(bytesToSkip, _length - _stream.Position);
            _stream.Position += remaining;
            bytesSkipped = remaining;
            return true;
        }

        protected override bool Read(Stream response, int bytesToRead, out int bytesRead, CefResourceReadCallback callback)
        {
            if (_stream == null)
            {
                bytesRead = 0;
                return false;
            }
            // A fresh buffer is made for each call, sized to CEF's request; the read may return
            // fewer bytes, and only those are copied.
            var buffer = new byte[bytesToRead];
            var read = _stream.Read(buffer, 0, bytesToRead);
            if (read <= 0)
            {
                bytesRead = 0;
                return false; // EOF
            }
            response.Write(buffer, 0, read);
            bytesRead = read;
            return true; // keep calling Read until EOF
        }

        /// <summary>
        /// No-op; bytes are written to the provided stream by <see cref="Read"/> instead.
        /// </summary>
        [Obsolete("Superseded by Read; CefGlue keeps it for the legacy resource-handler contract.")]
        protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            bytesRead = 0;
            return false;
        }

        protected override void Cancel()
        {
            // Closing and clearing the stream makes later Skip or Read calls return false instead
            // of touching a disposed stream.
            _stream?.Dispose();
            _stream = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream?.Dispose();
                _stream = null;
            }
            base.Dispose(disposing);
        }

        public void Dispose()
        {
            // Public disposal goes through Dispose(bool), so the stream closes and base cleanup
            // runs, then finalization is suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
