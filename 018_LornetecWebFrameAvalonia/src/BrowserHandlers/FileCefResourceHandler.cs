/*
 * Serves one file's bytes to Chromium as a resource response. Open opens the file for shared
 * reading and records its length. GetResponseHeaders reports that length with status 200 and the
 * given MIME type, and Skip and Read then advance through and copy from the same stream. Cancel
 * and Dispose close the stream, and the legacy ProcessRequest and ReadResponse overrides only
 * return false.
 */
using System;
using System.IO;
using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers;

/// <summary>
/// <see cref="CefResourceHandler"/> that streams a single file.
/// </summary>
public sealed class FileCefResourceHandler : CefResourceHandler, IDisposable
{
    private readonly string _filePath;
    private readonly string _mimeType;
    private System.IO.FileStream? _stream;
    private long _length;

    public FileCefResourceHandler(string filePath, string mimeType)
    {
        _filePath = filePath;
        _mimeType = mimeType;
    }

    protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
    {
        try
        {
            _stream = new System.IO.FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // The length is captured once here so GetResponseHeaders can report it before any
            // bytes are read.
            _length = _stream.Length;
            handleRequest = true;
            return true;
        }
        catch
        {
            // On an open failure, handleRequest is still true and false is returned, which in
            // CEF's resource-handler contract cancels the request instead of deferring it.
            handleRequest = true;
            return false;
        }
    }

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
        // If Open failed, this is still 0.
        responseLength = _length;
        redirectUrl = null;
    }

    protected override bool Skip(long bytesToSkip, out long bytesSkipped, CefResourceSkipCallback callback)
    {
        if (_stream == null)
        {
            bytesSkipped = 0;
            return false;
        }
        var remaining = _length - _stream.Position;
        // Example: with length 1000 and position 900, a request to skip 500 gives remaining 100,
        // so 100 bytes are skipped and reported.
        var skipCount = Math.Min(bytesToSkip, remaining);
        _stream.Position += skipCount;
        bytesSkipped = skipCount;
        return true;
    }

    protected override bool Read(Stream response, int bytesToRead, out int bytesRead, CefResourceReadCallback callback)
    {
        if (_stream == null)
        {
            bytesRead = 0;
            return false;
        }
        // A new buffer is allocated on every call, sized to what CEF asked for.
        var buffer = new byte[bytesToRead];
        var read = _stream.Read(buffer, 0, bytesToRead);
        // A read of zero means end of file; returning false with no bytes tells CEF the response
        // is complete.
        if (read <= 0)
        {
            bytesRead = 0;
            return false;
        }
        response.Write(buffer, 0, read);
        bytesRead = read;
        return true;
    }

    [Obsolete("Superseded by Read; CefGlue keeps it for the legacy resource-handler contract.")]
    protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
    {
        bytesRead = 0;
        return false;
    }

    protected override void Cancel()
    {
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

    public new void Dispose()
    {
        // The public Dispose routes through Dispose(true), so the stream is closed and the base
        // class cleans up too.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
