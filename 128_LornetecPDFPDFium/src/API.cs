/*
 * Wraps native PDFium entry points in static methods that load or create documents, load pages and
 * text pages, make bitmaps and page objects, and read text, metadata, sizes and colours. Each
 * wrapper that throws through PDFiumMethodFailedExceptionTools.ForThisMethod calls
 * PrepareForMethodCall just before its native call, and that order has to be kept. Documents
 * loaded from a byte array or a stream depend on resources that must outlive the load call: an
 * unmanaged copy of the bytes, or a GC handle to the registered stream. A cleanup action for each
 * is stored in DocumentCloseCallbacks under the document handle, and FPDF_CloseDocument_Callback
 * runs it before the native close. Getters that return text call native code twice, first to learn
 * the size and then to fill a buffer, and decode the buffer as UTF-16.
 */
using Lornetec.PDF.Common.Drawing;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Streams;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        /// <summary>
        /// A static wrapper class around the native`PDFium` functions provided by
        /// the native PDFium library. Also defines the known enumerations and struct arguments used by those native methods.
        /// </summary>
        internal static partial class API
        {
            /// <summary>
            /// Native lookup of a bookmark's first child; the parent is taken as a raw pointer so
            /// that a zero pointer can be passed.
            /// </summary>
            [DllImport(LibraryName)]
            private static extern HFPDFBookmark FPDFBookmark_GetFirstChild(
                HFPDFDocument hfpdfDocument,
                IntPtr bookmarkParent
            );
            /// <summary>
            /// A zero parent asks PDFium for the first top-level bookmark of the document rather
            /// than the child of some other bookmark.
            /// </summary>
            public static HFPDFBookmark FPDFBookmark_GetFirstChild(HFPDFDocument hfpdfDocument) =>
                FPDFBookmark_GetFirstChild(hfpdfDocument, IntPtr.Zero);

            /// <summary>
            /// Native title getter; its return value is the length the title needs, which may
            /// exceed buflen, and the wrapper below relies on that to decide whether to retry.
            /// </summary>
            [DllImport(LibraryName)]
            private static extern ulong FPDFBookmark_GetTitle(
                HFPDFBookmark bookmark,
                StringBuilder buffer,
                ulong buflen
            );
            /// <summary>
            /// Tries a small buffer first and retries at most once. The native return value is the
            /// length needed, so one extra call is enough. For a title that needs 50, the first
            /// call returns 50, which is greater than 20, so capacity grows to 50 and the second
            /// call fills it.
            /// </summary>
            public static string FPDFBookmark_GetTitle(HFPDFBookmark bookmark)
            {
                // Starting size of 20; short titles fit in this and need only one native call.
                var bufferLength = (ulong)20;
                var stringBuilder = new StringBuilder((int)bufferLength);
                var requiredLength = FPDFBookmark_GetTitle(bookmark, stringBuilder, bufferLength);

                // A required length within the buffer means the first call already produced the
                // whole title.
                if (requiredLength <= bufferLength)
                { return stringBuilder.ToString(); }

                // Grows to exactly the size the first call reported before calling again.
                bufferLength = requiredLength;
                stringBuilder.EnsureCapacity((int)bufferLength);
                requiredLength = FPDFBookmark_GetTitle(bookmark, stringBuilder, bufferLength);

                // The second call must report a length that fits the enlarged buffer; anything
                // else means the title changed size or the call failed.
                Assert.That(requiredLength <= bufferLength, "FPDFBookmark_GetTitle failed!");

                return stringBuilder.ToString();
            }

            /// <summary>
            /// Unix variant: the path is marshalled as UTF-8 and the library is bound under
            /// LibraryNameUnixNoPrefix, but the entry point is the same FPDF_LoadDocument.
            /// </summary>
            [DllImport(LibraryNameUnixNoPrefix, EntryPoint = nameof(FPDF_LoadDocument))]
            private static extern HFPDFDocument FPDF_LoadDocument_Unix(
                [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string? password
            );

            /// <summary>
            /// Non-Unix variant: the path is marshalled as UTF-16 (LPWStr) while the password stays
            /// UTF-8, so both variants share one entry point with different path encodings.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDF_LoadDocument))]
            private static extern HFPDFDocument FPDF_LoadDocument_Native(
                [MarshalAs(UnmanagedType.LPWStr)] string filePath,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string? password
            );
            /// <summary>
            /// Picks the import that matches the platform's path encoding and turns an invalid
            /// handle into an exception, so callers never see a failed load as a returned value.
            /// </summary>
            public static HFPDFDocument FPDF_LoadDocument(string filePath, string? password)
            {
                // Has to run before the native call, because ForThisMethod is used right after it
                // on failure.
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = Utils.IsPlatformUnix
                    ? FPDF_LoadDocument_Unix(filePath, password)
                    : FPDF_LoadDocument_Native(filePath, password);
                // An invalid handle is how PDFium reports a failed load, for example a missing
                // file, a wrong password or damaged data.
                if (result.IsInvalid)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return result;
            }

            /// <summary>
            /// Native in-memory load; PDFium reads from dataBuffer directly instead of taking a
            /// copy of its own.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDF_LoadMemDocument))]
            private static extern HFPDFDocument FPDF_LoadMemDocument_Native(
                IntPtr dataBuffer,
                int size,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string? password
            );
            /// <summary>
            /// Loads from a caller-owned unmanaged buffer. Nothing here copies or frees that
            /// memory, so it has to stay valid while the document is open. The byte-array overload
            /// below meets this by keeping its own copy alive until the document closes.
            /// </summary>
            public static HFPDFDocument FPDF_LoadMemDocument(
                IntPtr dataBuffer,
                int size,
                string? password)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDF_LoadMemDocument_Native(
                    dataBuffer: dataBuffer,
                    size: size,
                    password: password
                );
                if (result.IsInvalid)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return result;
            }

            /// <summary>
            /// Convenience overload that loads the whole array, from index 0 for its full length.
            /// </summary>
            public static HFPDFDocument FPDF_LoadMemDocument(
                byte[] pdfBytes,
                string? password
            )
            { return FPDF_LoadMemDocument(pdfBytes, 0, pdfBytes.Length, password); }
            /// <summary>
            /// Validates the slice, copies it into unmanaged memory, loads from the copy and ties
            /// freeing that copy to the document's close. On any failure on the way, the copy is
            /// released before the exception leaves.
            /// </summary>
            public static HFPDFDocument FPDF_LoadMemDocument(
                byte[] pdfDataBuffer,
                int pdfBytesStartIndex,
                int pdfByteCount,
                string? password)
            {
                // A negative start index is rejected before any memory is allocated.
                if (pdfBytesStartIndex < 0)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(pdfBytesStartIndex),
                        pdfBytesStartIndex,
                        message: $"`{nameof(pdfBytesStartIndex)}` must be greater than 0."
                    );
                }

                // A negative count is rejected; a count of zero passes this check and reaches the
                // native load.
                if (pdfByteCount < 0)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(pdfByteCount),
                        pdfByteCount,
                        message: $"`{nameof(pdfByteCount)}` must be greater than 0."
                    );
                }

                // The slice must lie inside the array. For example, with a 100-byte array, start
                // 90 and count 20 give 110, which is more than 100, so this throws.
                if (pdfBytesStartIndex + pdfByteCount > pdfDataBuffer.Length)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(pdfByteCount),
                        pdfByteCount,
                        message: $"`{nameof(pdfByteCount)}` is too large for the given data buffer and start index.");
                }

                // Unmanaged memory does not move during garbage collection, unlike the managed
                // array, so PDFium can keep pointing at it for as long as the document is open.
                var pdfBytesCopy = GlobalUnmanagedMemoryAllocation.Allocate(pdfByteCount);

                try
                {
                    // Copies only the requested slice, starting at pdfBytesStartIndex, into the
                    // start of the unmanaged block.
                    Marshal.Copy(
                        source: pdfDataBuffer,
                        startIndex: pdfBytesStartIndex,
                        destination: pdfBytesCopy.Location,
                        length: pdfByteCount
                    );

                    // The IntPtr overload throws on an invalid handle; that exception reaches the
                    // outer catch, which frees the copy.
                    var result = FPDF_LoadMemDocument(
                        dataBuffer: pdfBytesCopy.Location,
                        size: pdfByteCount,
                        password: password
                    );
                    try
                    {
                        // From here the document owns the copy: the free action runs when
                        // FPDF_CloseDocument_Callback closes this handle, not when this method
                        // returns.
                        DocumentCloseCallbacks.CollectHandleDisposalCallback(
                            result,
                            () => pdfBytesCopy.FreeCurrentlyAllocatedMemory());
                        return result;
                    }
                    catch
                    {
                        // If registering the close action fails, the new document handle is
                        // disposed before the exception goes on.
                        result.Dispose();
                        throw;
                    }
                }
                catch
                {
                    // Reached for a failed copy, load or registration; it releases the unmanaged
                    // copy so it is not leaked, then rethrows.
                    pdfBytesCopy.Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Reads one block for a stream-backed document. It finds the registered stream from
            /// the opaque pointer PDFium passes back, seeks to the absolute offset and reads until
            /// exactly sizeOutputBuffer bytes are in hand, then copies them to the native buffer.
            /// It returns false for an unknown stream, an early end of stream or any exception, so
            /// no managed exception leaves through the native caller.
            /// </summary>
            private static bool FPDF_LoadCustomDocument_ReadData(
                IntPtr stream,
                uint floatPositionOffset,
                IntPtr outputBuffer,
                uint sizeOutputBuffer)
            {
                try
                {
                    // stream is the GC handle that FPDF_LoadStreamDocument put into m_Param, and
                    // ActiveInputStreams maps it back to the Stream object.
                    var inputStream = ActiveInputStreams.GetActiveConsumerInputStream(stream);

                    // No registered stream for this handle, for example after it was removed, is
                    // reported to PDFium as a failed read.
                    if (inputStream == null)
                    {
                        return false;
                    }

                    // Offsets from PDFium are absolute from the start of the data, so every block
                    // begins with a seek from SeekOrigin.Begin and no position is remembered
                    // between calls.
                    inputStream.Seek(floatPositionOffset, SeekOrigin.Begin);

                    // A managed staging buffer is used because Stream.Read can only fill a managed
                    // array.
                    var buffer = new byte[sizeOutputBuffer];

                    //Read from the input stream until we've loaded sizeOutputBuffer byte.
                    var currentBytesRead = 0;
                    // Stream.Read may return fewer bytes than asked for, so it is called in a
                    // loop. For a 512-byte request, reads of 300 and then 212 bytes finish after
                    // two passes.
                    while (currentBytesRead < sizeOutputBuffer)
                    {
                        var bytesRead = inputStream.Read(buffer, currentBytesRead, (int)sizeOutputBuffer - currentBytesRead);

                        // A read of zero bytes means end of stream before the block was full; the
                        // partial data is dropped and the native buffer is left as it was.
                        if (bytesRead == 0)
                        { return false; }

                        currentBytesRead += bytesRead;
                    }

                    // Only a complete block is copied out, so PDFium never receives a half-filled
                    // buffer marked as a success.
                    Marshal.Copy(buffer, 0, outputBuffer, (int)sizeOutputBuffer);

                    return true;
                }
                catch (Exception exception)
                {
                    // Exceptions from seeking or reading end here and become a false return; the
                    // exception is logged and passed to RegisterStreamReadError instead of being
                    // thrown.
                    DLog.Error("Error reading from Stream.", exception);

                    PDFiumMethodFailedException.RegisterStreamReadError(exception);

                    return false;
                }
            }

            /// <summary>
            /// The FPDF_FILEACCESS struct is passed by reference with in, so the native side gets a
            /// pointer to it without the wrapper copying it again.
            /// </summary>
            [DllImport(LibraryName)]
            private static extern HFPDFDocument FPDF_LoadCustomDocument(
                in FPDF_FILEACCESS pFileAccess,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string? password
            );
            /// <summary>
            /// Opens a document that PDFium reads lazily from a .NET stream. The stream is
            /// registered under a GC handle, described to PDFium with its length and a read
            /// callback, and the handle is freed only when the document closes. The stream
            /// therefore has to stay usable for the whole life of the document.
            /// </summary>
            public static HFPDFDocument FPDF_LoadStreamDocument(Stream inputPDFStream, string? password)
            {
                // An unreadable stream is rejected before anything is registered, so nothing has
                // to be undone.
                if (!inputPDFStream.CanRead)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(inputPDFStream),
                        message: $"`{nameof(inputPDFStream)}` must be readable."
                    );
                }

                // PDFium needs the total length up front for m_FileLength; a stream that cannot
                // report it throws NotSupportedException, and that is turned into an argument
                // error.
                long pdfStreamLength;
                try
                {
                    pdfStreamLength = inputPDFStream.Length;
                }
                catch (NotSupportedException)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(inputPDFStream),
                        inputPDFStream,
                        message: $"Unable to get length of {nameof(inputPDFStream)}.");
                }

                // Stays null for seekable streams; only non-seekable streams get a wrapper.
                BufferingWrappedStream? bufferedPDFStream = null;

                // The read callback seeks to arbitrary offsets, so a non-seekable stream is
                // wrapped in a BufferingWrappedStream before it is registered.
                if (!inputPDFStream.CanSeek)
                {
                    bufferedPDFStream = new BufferingWrappedStream(inputPDFStream);
                }

                // Registers the stream, or its wrapper, and gets the GC handle that PDFium will
                // pass back as the first argument of every block read.
                var gcHandleForPDFStream = ActiveInputStreams.RegisterActiveInputStream(bufferedPDFStream ?? inputPDFStream);

                // Tells PDFium the data length, the block-reading function and the registered
                // handle that identifies this stream.
                var pdfFileAccess = new FPDF_FILEACCESS()
                {
                    m_FileLength = (uint)pdfStreamLength,
                    m_GetBlock = Marshal.GetFunctionPointerForDelegate<FileReadBlockCallback>(ReadDataCallback),
                    m_Param = gcHandleForPDFStream
                };

                // Runs after all managed setup and right before the native call, so that
                // ForThisMethod below reflects this load.
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDF_LoadCustomDocument(
                    pFileAccess: pdfFileAccess,
                    password: password
                );

                // On failure nothing may keep the stream registered, because no document close
                // will ever run a cleanup action for an invalid handle.
                if (result.IsInvalid)
                {
                    // The exception is built before the cleanup steps so that it is taken right
                    // after the native call.
                    var ex = PDFiumMethodFailedExceptionTools.ForThisMethod();
                    // Removes the registration made above; the assertion checks that the handle
                    // was in fact present.
                    Assert.That(
                        ActiveInputStreams.RemoveFromActiveInputStreamsCacheAndReturnRemovalOutcome(gcHandleForPDFStream),
                        "We should have successfully removed a Stream from our ActiveInputStreams helper.");

                    // Releases the buffering wrapper when one was created; for a seekable stream
                    // nothing extra was made, so this does nothing.
                    bufferedPDFStream?.ReleaseUnderlyingStreamAndDispose();
                    throw ex;
                }

                // On success the GC handle has to live as long as the document, because PDFium may
                // read more blocks at any time; freeing it is left to the document's close
                // callback.
                var addedCollectCloseCallback = DocumentCloseCallbacks.CollectHandleDisposalCallback(
                    result,
                    () => gcHandleForPDFStream.Free());

                // If this registration failed, the handle would never be freed, and the assertion
                // reports that.
                Assert.That(
                    addedCollectCloseCallback,
                    "We should have succesfully added a callback to our DocumentCloseCallbacks helper.");

                return result;
            }


            /// <summary>
            /// Raw native close; it is only called from FPDF_CloseDocument_Callback, after any
            /// registered cleanup has run.
            /// </summary>
            [DllImport(LibraryName, SetLastError = false)]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern void FPDF_CloseDocument(IntPtr document);

            /// <summary>
            /// Closes a document by first running the cleanup action registered for its handle,
            /// such as freeing an unmanaged byte copy or a stream handle, and then calling the
            /// native close. The native close sits in finally, so it runs even if the cleanup
            /// throws.
            /// </summary>
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static void FPDF_CloseDocument_Callback(IntPtr document)
            {
                try
                {
                    // Returns null when no action was registered, for example for documents opened
                    // from a file path or created new, and then only the native close happens.
                    var collectCloseCallback = DocumentCloseCallbacks.GetActiveCloseCallback(document);
                    collectCloseCallback?.Invoke();
                }
                catch (Exception exception)
                {
                    // Errors in the cleanup action are reported and swallowed so they cannot stop
                    // the native close or escape from this close path.
                    try
                    {
                        // The report is wrapped in its own empty catch, so even a throwing
                        // assertion or logger cannot get in the way of the close.
                        Assert.That(false, "Error encountered in document close callback mechanism.");
                        DLog.Error("Error encountered in document close callback mechanism.", exception);
                    }
                    catch { }
                }
                finally
                {
                    // Runs after the cleanup action in every case, whether it succeeded, threw or
                    // was absent.
                    FPDF_CloseDocument(document);
                }
            }


            /// <summary>
            /// Native version query; a false return means PDFium could not report a version, for
            /// example for a document created in memory.
            /// </summary>
            [DllImport(LibraryName)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDF_GetFileVersion(
                HFPDFDocument hFPDFDocument,
                out int pDFVersion
            );
            /// <summary>
            /// Returns null instead of throwing when the version is unavailable or is not a defined
            /// PDFFileVersion member. PDFium reports versions as integers such as 14 for 1.4, and a
            /// number with no matching member is logged as a warning.
            /// </summary>
            public static PDFFileVersion? FPDF_GetFileVersion(HFPDFDocument hFPDFDocument)
            {
                if (!FPDF_GetFileVersion(hFPDFDocument, out var result))
                { return null; }

                // Enum.IsDefined checks the raw integer against the declared members before the
                // cast, because casting an undefined integer to an enum would not fail on its own.
                if (!Enum.IsDefined(typeof(PDFFileVersion), result))
                {
                    DLog.Warn($"Unknown PDF file version encountered: `{result}`. Returning null.");
                    return null;
                }

                return (PDFiumDocument.API.PDFFileVersion)result;
            }

            /// <summary>
            /// Native page size query by index; it does not need the page to be loaded, and the out
            /// doubles are written straight into the caller's struct fields.
            /// </summary>
            [DllImport(LibraryName, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDF_GetPageSizeByIndex(
                HFPDFDocument hFPDFDocument,
                int pageIndex,
                out double width,
                out double height
            );
            /// <summary>
            /// Gets a page's size without loading the page; a false native result, such as for an
            /// index past the last page, becomes an exception.
            /// </summary>
            public static FPDF_SIZE FPDF_GetPageSizeByIndex(HFPDFDocument hFPDFDocument, int pageIndex)
            {
                var result = new FPDF_SIZE();

                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                // The out arguments point at result.Width and result.Height, so on success the
                // struct is already filled and no copy step is needed.
                if (!FPDF_GetPageSizeByIndex(
                    hFPDFDocument: hFPDFDocument,
                    pageIndex: pageIndex,
                    width: out result.Width,
                    height: out result.Height
                ))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }

                return result;
            }

            /// <summary>
            /// Native catalog setter; both strings are marshalled as UTF-8, and a null attribute
            /// value is passed through as a null pointer.
            /// </summary>
            [DllImport(LibraryName, SetLastError = true, EntryPoint = nameof(FPDF_SetCatalogEntry))]
            private static extern int FPDF_SetCatalogEntry_Native(
                HFPDFDocument hFPDFDocument,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string? attributeValue);
            /// <summary>
            /// Passes the native integer result through unchanged and does not judge success
            /// itself; callers must read the returned value.
            /// </summary>
            public static int FPDF_SetCatalogEntry(
                HFPDFDocument hFPDFDocument,
                string attribute,
                string? attributeValue)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                return FPDF_SetCatalogEntry_Native(
                    hFPDFDocument: hFPDFDocument,
                    attribute: attribute,
                    attributeValue: attributeValue
                );
            }

            /// <summary>
            /// Native page load by zero-based index; it returns an invalid handle when the page
            /// cannot be loaded.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDF_LoadPage))]
            private static extern HFPDFPage FPDF_LoadPage_Native(
                HFPDFDocument hFPDFDocument,
                int pageIndex
            );
            /// <summary>
            /// Loads one page and throws instead of returning an invalid handle.
            /// </summary>
            public static HFPDFPage FPDF_LoadPage(HFPDFDocument hFPDFDocument, int pageIndex)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDF_LoadPage_Native(
                    hFPDFDocument: hFPDFDocument,
                    pageIndex: pageIndex
                    );
                if (result.IsInvalid)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }

                return result;
            }

            /// <summary>
            /// Called directly with no failure check; the result is whatever the native call
            /// returns.
            /// </summary>
            [DllImport(LibraryName, SetLastError = true)]
            internal static extern double FPDF_GetPageWidth(HFPDFPage hFPDFPage);

            /// <summary>
            /// Same as FPDF_GetPageWidth but for height; also unchecked.
            /// </summary>
            [DllImport(LibraryName, SetLastError = true)]
            internal static extern double FPDF_GetPageHeight(HFPDFPage hFPDFPage);

            /// <summary>
            /// Builds the size from two separate native calls on an already loaded page, unlike
            /// FPDF_GetPageSizeByIndex, which works from the document and an index.
            /// </summary>
            public static FPDF_SIZE FPDF_GetPageSize(HFPDFPage hFPDFPage) => new FPDF_SIZE()
            {
                Width = FPDF_GetPageWidth(hFPDFPage),
                Height = FPDF_GetPageHeight(hFPDFPage)
            };


            /// <summary>
            /// Native bitmap creation; useAlphaChannel is marshalled as a 4-byte Win32 BOOL.
            /// </summary>
            [DllImport(LibraryName, SetLastError = true, EntryPoint = nameof(FPDFBitmap_Create))]
            private static extern HFPDFBitmap FPDFBitmap_Create_Native(
                int width,
                int height,
                [MarshalAs(UnmanagedType.Bool)]
                bool useAlphaChannel
            );
            /// <summary>
            /// Creates a bitmap and throws if PDFium returns an invalid handle, for example for
            /// sizes it cannot allocate.
            /// </summary>
            public static HFPDFBitmap FPDFBitmap_Create(int width, int height, bool useAlphaChannel)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFBitmap_Create_Native(
                    width: width,
                    height: height,
                    useAlphaChannel: useAlphaChannel
                    );
                if (result.IsInvalid)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return result;
            }


            /// <summary>
            /// Extended bitmap creation with an explicit pixel format, an optional caller-supplied
            /// pixel buffer (scan0) and a row stride in bytes.
            /// </summary>
            [DllImport(LibraryName, SetLastError = true, EntryPoint = nameof(FPDFBitmap_CreateEx))]
            private static extern HFPDFBitmap FPDFBitmap_CreateEx_Native(
                int width,
                int height,
                FPDFBitmapFormat format,
                IntPtr scan0,
                int stride
            );
            /// <summary>
            /// Same checked pattern as FPDFBitmap_Create; any memory passed as scan0 stays the
            /// caller's to manage.
            /// </summary>
            public static HFPDFBitmap FPDFBitmap_CreateEx(int width, int height, FPDFBitmapFormat format, IntPtr scan0, int stride)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFBitmap_CreateEx_Native(
                    width: width,
                    height: height,
                    format: format,
                    scan0: scan0,
                    stride: stride
                );
                if (result.IsInvalid)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }

                return result;
            }


            /// <summary>
            /// Native metadata getter. With a null buffer and size 0 it only reports the number of
            /// bytes the value needs, including the terminator; SizeParamIndex ties the array's
            /// length to sizeOfOutput.
            /// </summary>
            [DllImport(LibraryName, SetLastError = false)]
            private static extern uint FPDF_GetMetaText(
                HFPDFDocument hFPDFDocument,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string tag,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[]? pOutput,
                uint sizeOfOutput
            );


            /// <summary>
            /// Reads a metadata value by tag in two calls: one to size the buffer and one to fill
            /// it. For a value "Hi", the first call returns 6 (two UTF-16 characters plus a 2-byte
            /// terminator), a 6-byte buffer is filled, and the first 4 bytes decode to "Hi".
            /// </summary>
            private static string? FPDF_GetMetaText(HFPDFDocument hFPDFDocument, string tag)
            {
                var sizeofTagValueBufferRequiredInBytes = FPDF_GetMetaText(
                    hFPDFDocument: hFPDFDocument,
                    tag: tag,
                    pOutput: null,
                    sizeOfOutput: 0
                );

                // A size of 2 or less means at most the terminator, so an absent or empty value is
                // returned as null rather than as an empty string.
                if (sizeofTagValueBufferRequiredInBytes <= 2)
                {
                    return null;
                }

                // The buffer is sized exactly to the reported byte count, terminator included.
                var tagValueBuffer = new byte[sizeofTagValueBufferRequiredInBytes];
                var returnedBdeclaredSizeBufferInBytes = FPDF_GetMetaText(
                    hFPDFDocument: hFPDFDocument,
                    tag: tag,
                    pOutput: tagValueBuffer,
                    sizeOfOutput: sizeofTagValueBufferRequiredInBytes
                );

                // Both calls must report the same size; a mismatch means the value or the call
                // changed between the two steps.
                Assert.That(sizeofTagValueBufferRequiredInBytes == returnedBdeclaredSizeBufferInBytes, "An error might have occurred in FPDF_GetMetaText - we were expecting it to return the string length in bytes, but it seems to have given another value.");

                return Encoding.Unicode.GetString(tagValueBuffer, 0, ((int)sizeofTagValueBufferRequiredInBytes) - 2); // FPDF_GetMetaText returns the string size including the trailing NUL character, so it's two bytes higher than the string length.
            }

            /// <summary>
            /// The enum member's name is used as the tag string, so each PDFMetadataTag name has to
            /// match the metadata key spelling exactly.
            /// </summary>
            public static string? FPDF_GetMetaText(
                HFPDFDocument hFPDFDocument,
                PDFMetadataTag metadataTag
            )
            {
                return FPDF_GetMetaText(
                    hFPDFDocument: hFPDFDocument,
                    tag: Enum.GetName<PDFMetadataTag>(metadataTag)
                );
            }

            /// <summary>
            /// Passes any tag string straight through, for keys the PDFMetadataTag enum does not
            /// cover.
            /// </summary>
            public static string? FPDF_GetMetaTextForCustomTag(
                HFPDFDocument hFPDFDocument, string customMetadataTag)
            {
                return FPDF_GetMetaText(hFPDFDocument, customMetadataTag);
            }


            /// <summary>
            /// Native page label getter with the same query-then-fill contract as FPDF_GetMetaText:
            /// a null buffer and size 0 return the byte size needed, terminator included.
            /// </summary>
            [DllImport(LibraryName, SetLastError = false)]
            private static extern uint FPDF_GetPageLabel(
                HFPDFDocument hFPDFDocument,
                int pageIndex,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[]? pOutput,
                uint sizeOfOutput
            );

            /// <summary>
            /// Same two-call pattern as the metadata getter. A page with no label, or an empty one,
            /// reports 2 bytes or fewer and returns null.
            /// </summary>
            public static string? FPDF_GetPageLabel(
                HFPDFDocument hFPDFDocument,
                int pageIndex
            )
            {
                var sizeOfPageLabelBufferRequiredInBytes = FPDF_GetPageLabel(
                    hFPDFDocument: hFPDFDocument,
                    pageIndex: pageIndex,
                    pOutput: null,
                    sizeOfOutput: 0
                );

                // 2 bytes is the terminator alone, so nothing is left to decode.
                if (sizeOfPageLabelBufferRequiredInBytes <= 2)
                {
                    return null;
                }

                var pageLabelBuffer = new byte[sizeOfPageLabelBufferRequiredInBytes];
                // The second call fills the buffer, and its return value is checked against the
                // first call's size.
                var sizeOfPageLabelBufferDeclaredInBytes = FPDF_GetPageLabel(
                    hFPDFDocument: hFPDFDocument,
                    pageIndex: pageIndex,
                    pOutput: pageLabelBuffer,
                    sizeOfOutput: sizeOfPageLabelBufferRequiredInBytes
                );

                Assert.That(sizeOfPageLabelBufferRequiredInBytes == sizeOfPageLabelBufferDeclaredInBytes, "An error might have occurred in FPDF_GetPageLabel - we were expecting it to return teh string length in bytes, but it seems to have given another value.");

                return Encoding.Unicode.GetString(pageLabelBuffer, 0, ((int)sizeOfPageLabelBufferRequiredInBytes) - 2); // FPDF_GetPageLabel returns the string size including the trailing NUL character, so it's two bytes higher than the string length.
            }


            #region pdfium_text.h

            /// <summary>
            /// Native text-page load; the returned handle belongs to one loaded page.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFText_LoadPage))]
            private static extern HFPDFTextPage FPDFText_LoadPage_Native(HFPDFPage hFPDFPage);
            /// <summary>
            /// Loads the text layer of a page and throws on an invalid handle; all FPDFText_
            /// functions below work on this handle.
            /// </summary>
            public static HFPDFTextPage FPDFText_LoadPage(HFPDFPage hFPDFPage)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFText_LoadPage_Native(hFPDFPage: hFPDFPage);
                if (result.IsInvalid)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return result;
            }

            /// <summary>
            /// Native character box; the out order is left, right, bottom, top, which is not the
            /// order FPDFText_GetRect uses.
            /// </summary>
            [DllImport(LibraryName)]
            private static extern void FPDFText_GetCharBox(
                HFPDFTextPage hTextPage,
                int characterIndex,
                out double left,
                out double right,
                out double bottom,
                out double top
            );
            /// <summary>
            /// Fills an FPDF_RECT from the character box. Named out arguments map each side to its
            /// field, so the native parameter order does not matter here; no failure check is made.
            /// </summary>
            public static FPDF_RECT FPDFText_GetCharBox(HFPDFTextPage hFPDFTextPage, int characterIndex)
            {
                var result = new FPDF_RECT();

                FPDFText_GetCharBox(
                    hTextPage: hFPDFTextPage,
                    characterIndex: characterIndex,
                    left: out result.Left,
                    right: out result.Right,
                    bottom: out result.Bottom,
                    top: out result.Top
                    );

                return result;
            }

            /// <summary>
            /// Native character origin; the point is written to two out doubles.
            /// </summary>
            [DllImport(LibraryName)]
            private static extern void FPDFText_GetCharOrigin(
                HFPDFTextPage hTextPage,
                int characterIndex,
                out double originX,
                out double originY
            );
            /// <summary>
            /// Returns the character's origin point, written straight into the struct fields;
            /// unchecked.
            /// </summary>
            public static FPDF_POINT FPDFText_GetCharOrigin(HFPDFTextPage hFPDFTextPage, int characterIndex)
            {
                var result = new FPDF_POINT();

                FPDFText_GetCharOrigin(
                    hTextPage: hFPDFTextPage,
                    characterIndex: characterIndex,
                    originX: out result.X,
                    originY: out result.Y
                    );

                return result;
            }

            /// <remarks>Note: if (x,y) is within a character, the index of that character will be returned.</remarks>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFText_GetCharIndexAtPos))]
            private static extern int FPDFText_GetCharIndexAtPos_Native(
                HFPDFTextPage hTextPage,
                double x,
                double y,
                double xTolerance,
                double yTolerance
            );
            /// <summary>
            /// Maps the native result to three cases: -3 throws, any other negative value (such as
            /// -1 when no character lies within the tolerances) gives null, and zero or more is the
            /// character index.
            /// </summary>
            public static int? FPDFText_GetCharIndexAtPos(
                HFPDFTextPage hFPDFTextPage,
                double x,
                double y,
                double xTolerance,
                double yTolerance
            )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFText_GetCharIndexAtPos_Native(
                    hTextPage: hFPDFTextPage,
                    x: x,
                    y: y,
                    xTolerance: xTolerance,
                    yTolerance: yTolerance
                    );

                // -3 is the one negative code treated as a failure of the call rather than as "no
                // character found".
                if (result == -3)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                else if (result < 0)
                {
                    return null;
                }
                else { return result; }
            }

            /// <summary>
            /// Native text extraction into a byte buffer of UTF-16 units; its return value counts
            /// the characters written, including a terminator.
            /// </summary>
            [DllImport(LibraryName, SetLastError = false)]
            private static extern int FPDFText_GetText(
                HFPDFTextPage hTextPage,
                int characterStartIndex,
                int count,
                [MarshalAs(UnmanagedType.LPArray)]
                [Out] byte[] resultBuffer
            );
            /// <summary>
            /// Extracts up to maximumCount characters. The buffer holds maximumCount+1 UTF-16
            /// units, which leaves room for the terminator: for maximumCount 5 it is 12 bytes. If
            /// the call returns 6, one is dropped for the terminator and 5 characters (10 bytes)
            /// are decoded.
            /// </summary>
            public static string FPDFText_GetText(
                HFPDFTextPage hFPDFTextPage,
                int characterStartIndex,
                int maximumCount
            )
            {
                // Two bytes per UTF-16 unit, plus one unit for the terminator that PDFium writes.
                var textRead = new byte[(maximumCount + 1) * 2];
                var numberCharactersRead = FPDFText_GetText(
                    hTextPage: hFPDFTextPage,
                    characterStartIndex: characterStartIndex,
                    count: maximumCount,
                    resultBuffer: textRead
                );
                numberCharactersRead--; //We don't want the terminator
                                        //as FPDFText_GetText returns it.
                if (numberCharactersRead > 0) //We may have terminator only.
                { return Encoding.Unicode.GetString(textRead, 0, numberCharactersRead * 2); }

                // Returned when only the terminator was written or nothing at all.
                return string.Empty;
            }

            /// <summary>
            /// Reads from characterStartIndex to the end of the page: for a 120-character page and
            /// start 20, maximumCount is 100.
            /// </summary>
            public static string FPDFText_GetText(
                HFPDFTextPage hFPDFTextPage,
                int characterStartIndex
            )
            {
                return FPDFText_GetText(
                    hFPDFTextPage: hFPDFTextPage,
                    characterStartIndex: characterStartIndex,
                    maximumCount: FPDFText_CountChars(hFPDFTextPage) - characterStartIndex
                    );
            }

            /// <summary>
            /// Reads the whole page text by starting at index 0.
            /// </summary>
            public static string FPDFText_GetText(
                HFPDFTextPage hFPDFTextPage
            )
            {
                return FPDFText_GetText(
                    hFPDFTextPage: hFPDFTextPage,
                    characterStartIndex: 0
                    );
            }

            /// <summary>
            /// Native rectangle count for a character range; the rectangles it computes are the
            /// ones FPDFText_GetRect later reads by index.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFText_CountRects))]
            private static extern int FPDFText_CountRects_Native(
                HFPDFTextPage hTextPage,
                int startCharacterIndex,
                int characterCount
            );
            /// <summary>
            /// Counts the rectangles that cover a run of characters, and treats a count of 0 as a
            /// failure.
            /// </summary>
            public static int FPDFText_CountRects(
                HFPDFTextPage hFPDFTextPage,
                int startCharacterIndex,
                int characterCount
            )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFText_CountRects_Native(
                    hTextPage: hFPDFTextPage,
                    startCharacterIndex: startCharacterIndex,
                    characterCount: characterCount
                    );

                // A count of zero is turned into an exception, so callers always get at least one
                // rectangle or an error.
                if (result == 0)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return result;
            }

            /// <summary>
            /// Native rectangle getter; the out order is left, top, right, bottom.
            /// </summary>
            [DllImport(LibraryName)]
            private static extern void FPDFText_GetRect(
                HFPDFTextPage hTextPage,
                int rectangleIndex,
                out double left,
                out double top,
                out double right,
                out double bottom
            );
            /// <summary>
            /// Reads one rectangle computed by the most recent FPDFText_CountRects call on this
            /// text page, so that call has to come first; unchecked.
            /// </summary>
            public static FPDF_RECT FPDFText_GetRect(HFPDFTextPage hFPDFTextPage, int rectangleIndex)
            {
                var result = new FPDF_RECT();

                FPDFText_GetRect(
                    hTextPage: hFPDFTextPage,
                    rectangleIndex: rectangleIndex,
                    left: out result.Left,
                    top: out result.Top,
                    right: out result.Right,
                    bottom: out result.Bottom
                );

                return result;
            }

            /// <summary>
            /// Native bounded-text getter; with a null buffer and length 0 it returns the number of
            /// characters inside the box. bufferLength counts characters, not bytes.
            /// </summary>
            [DllImport(LibraryName, SetLastError = false)]
            private static extern int FPDFText_GetBoundedText(
                HFPDFTextPage hTextPage,
                double left,
                double top,
                double right,
                double bottom,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)]
                byte[]? buffer,
                int bufferLength
            );
            /// <summary>
            /// Two calls: the first counts the characters in the box, the second fills a buffer of
            /// count+1 UTF-16 units. For 8 characters, the buffer is 18 bytes and the first 16 are
            /// decoded.
            /// </summary>
            public static string FPDFText_GetBoundedText(
                HFPDFTextPage hFPDFTextPage,
                double left,
                double top,
                double right,
                double bottom
            )
            {
                var characterCount = FPDFText_GetBoundedText(
                    hTextPage: hFPDFTextPage,
                    left: left,
                    top: top,
                    right: right,
                    bottom: bottom,
                    buffer: null,
                    bufferLength: 0
                );

                // An empty box skips the second call and the buffer allocation.
                if (characterCount == 0) { return string.Empty; } //nothing found.

                var textRead = new byte[(characterCount + 1) * 2];
                var numberOfCharsRead = FPDFText_GetBoundedText(
                    hTextPage: hFPDFTextPage,
                    left: left,
                    top: top,
                    right: right,
                    bottom: bottom,
                    buffer: textRead,
                    bufferLength: characterCount
                );

                // The second call should return the same count as the first; the assertion flags a
                // short read.
                Assert.That(numberOfCharsRead == characterCount, "Expected to read all of the characters within a bounded region, but we seem to have only received some.");

                // Decodes only the characters reported as read, so the spare terminator unit in
                // the buffer is ignored.
                return Encoding.Unicode.GetString(textRead, 0, numberOfCharsRead * 2);
            }

            /// <summary>
            /// Overload that unpacks an FPDF_RECT into the four edges.
            /// </summary>
            public static string FPDFText_GetBoundedText(
                HFPDFTextPage hFPDFTextPage,
                FPDF_RECT bounds
            )
            {
                return FPDFText_GetBoundedText(
                    hFPDFTextPage: hFPDFTextPage,
                    left: bounds.Left,
                    top: bounds.Top,
                    right: bounds.Right,
                    bottom: bounds.Bottom
                );
            }

            /// <summary>
            /// Packs the channels into one 32-bit value, alpha in the top byte. For example,
            /// a=0xFF, r=0x10, g=0x20, b=0x30 gives 0xFF102030; the shifts are done as int and the
            /// uint cast keeps the bit pattern.
            /// </summary>
            public static uint FPDF_ARGB(byte a, byte r, byte g, byte b)
            { return (uint)(((a) << 24) | ((r) << 16) | ((g) << 8) | ((b))); }

            /// <summary>
            /// Packs a System.Drawing.Color's channels in the same ARGB order.
            /// </summary>
            public static uint FPDF_ARGB(System.Drawing.Color color)
            { return FPDF_ARGB(a: color.A, r: color.R, g: color.G, b: color.B); }

            /// <summary>
            /// Inverse of FPDF_ARGB: each shift moves a channel into the low byte and the byte cast
            /// drops the higher bits, so 0xFF102030 gives back A=255, R=16, G=32, B=48.
            /// </summary>
            public static System.Drawing.Color FPDF_FromARGB(uint argb)
            {
                return Color.FromArgb(
                    alpha: (byte)(argb >> 24),
                    red: (byte)(argb >> 16),
                    green: (byte)(argb >> 8),
                    blue: (byte)(argb)
                        );
            }
            #endregion

            /// <summary>
            /// Native creation of an empty document.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDF_CreateNewDocument))]
            private static extern HFPDFDocument FPDF_CreateNewDocument_Native();
            /// <summary>
            /// Creates a new in-memory document; no close callback is registered for it, so closing
            /// it only calls the native close.
            /// </summary>
            public static HFPDFDocument FPDF_CreateNewDocument()
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDF_CreateNewDocument_Native();
                if (result.IsInvalid)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return result;
            }

            /// <summary>
            /// Native page creation; pageIndex is the position where the new page is inserted.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFPage_New))]
            private static extern HFPDFPage FPDFPage_New_Native(
                HFPDFDocument hFPDFDocument,
                int pageIndex,
                double width,
                double height
            );
            /// <summary>
            /// Inserts a new page of the given width and height and throws on an invalid handle.
            /// </summary>
            public static HFPDFPage FPDFPage_New(
                HFPDFDocument hFPDFDocument,
                int pageIndex,
                double width,
                double height)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFPage_New_Native(
                    hFPDFDocument: hFPDFDocument,
                    pageIndex: pageIndex,
                    width: width,
                    height: height
                );
                if (result.IsInvalid)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return result;
            }


            #region fpdf_edit.h
            /// <summary>
            /// Returns a raw pointer instead of a handle type, so the wrapper decides how to wrap
            /// it.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFPage_GetObject))]
            private static extern IntPtr FPDFPage_GetObject_Native(HFPDFPage hFPDFPage, int index);
            /// <summary>
            /// Fetches a page object by index. A zero pointer throws; otherwise the pointer is
            /// wrapped by CreateHandleForPDFiumOwnedPageObject.
            /// </summary>
            public static HFPDFPageObject FPDFPage_GetObject(HFPDFPage hFPDFPage, int index)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                IntPtr resultPtr = FPDFPage_GetObject_Native(
                    hFPDFPage: hFPDFPage,
                    index: index
                    );
                if (resultPtr == System.IntPtr.Zero)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return HFPDFPageObject.CreateHandleForPDFiumOwnedPageObject(resultPtr);
            }

            /// <summary>
            /// Native bounds getter for a page object; the out values are floats, unlike the
            /// double-based text boxes.
            /// </summary>
            [DllImport(LibraryName)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDFPageObj_GetBounds(
                HFPDFPageObject hFPDFPageObject,
                out float left,
                out float bottom,
                out float right,
                out float top
            );
            /// <summary>
            /// Fills an FPDF_RECTF through named out arguments and throws when the native call
            /// reports failure.
            /// </summary>
            public static FPDF_RECTF FPDFPageObj_GetBounds(HFPDFPageObject hFPDFPageObject)
            {
                var result = new FPDF_RECTF();

                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                if (!FPDFPageObj_GetBounds(
                    hFPDFPageObject: hFPDFPageObject,
                    left: out result.Left,
                    bottom: out result.Bottom,
                    right: out result.Right,
                    top: out result.Top
                ))
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return result;
            }
            #endregion


            /// <summary>
            /// Native content regeneration; returns false on failure.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFPage_GenerateContent))]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDFPage_GenerateContent_Native(HFPDFPage hFPDFPage);

            /// <summary>
            /// Regenerates a page's content and throws if PDFium reports failure.
            /// </summary>
            public static void FPDFPage_GenerateContent(HFPDFPage hFPDFPage)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                if (!FPDFPage_GenerateContent_Native(hFPDFPage: hFPDFPage))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }

            /// <summary>
            /// Native annotation transform taking the six coefficients a to f of a 2D affine
            /// matrix.
            /// </summary>
            [DllImport(LibraryName)]
            private static extern void FPDFPage_TransformAnnots(
            HFPDFPage hFPDFPage,
            double a,
            double b,
            double c,
            double d,
            double e,
            double f);
            /// <summary>
            /// Unpacks FPDF_MATRIX into its six coefficients; no result is checked.
            /// </summary>
            public static void FPDFPage_TransformAnnots(HFPDFPage hFPDFPage, FPDF_MATRIX matrix) =>
                FPDFPage_TransformAnnots(
                            hFPDFPage: hFPDFPage,
                            a: matrix.A,
                            b: matrix.B,
                            c: matrix.C,
                            d: matrix.D,
                            e: matrix.E,
                            f: matrix.F);

            /// <summary>
            /// Native page-object transform taking the same six coefficients.
            /// </summary>
            [DllImport(LibraryName)]
            private static extern void FPDFPageObj_Transform(
                HFPDFPageObject hFPDFPageObject,
                double a,
                double b,
                double c,
                double d,
                double e,
                double f);
            /// <summary>
            /// Applies an FPDF_MATRIX to a page object by passing A to F in order; unchecked.
            /// </summary>
            public static void FPDFPageObj_Transform(HFPDFPageObject hFPDFPageObject, FPDF_MATRIX matrix) =>
                FPDFPageObj_Transform(
                            hFPDFPageObject: hFPDFPageObject,
                            a: matrix.A,
                            b: matrix.B,
                            c: matrix.C,
                            d: matrix.D,
                            e: matrix.E,
                            f: matrix.F);


            /// <summary>
            /// Native blend-mode setter; the mode is passed as a UTF-8 name.
            /// </summary>
            [DllImport(LibraryName)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDFPageObj_SetBlendMode(
                HFPDFPageObject hFPDFPageObject,
                [MarshalAs(UnmanagedType.LPUTF8Str)] string blendMode
            );
            /// <summary>
            /// Uses the BlendMode member's name as the string sent to PDFium, so the enum names
            /// have to match the names PDFium accepts; AssertNotNull fails for a value with no
            /// member name.
            /// </summary>
            public static void FPDFPageObj_SetBlendMode(HFPDFPageObject hFPDFPageObject, BlendMode blendMode) =>
                FPDFPageObj_SetBlendMode(hFPDFPageObject, Enum.GetName(blendMode).AssertNotNull());


            #region Images

            /// <summary>
            /// Native image-object creation tied to a document.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFPageObj_NewImageObj))]
            private static extern HFPDFPageObject.Image FPDFPageObj_NewImageObj_Native(HFPDFDocument hFPDFDocument);
            /// <summary>
            /// Creates an empty image object for the document and throws on an invalid handle.
            /// </summary>
            public static HFPDFPageObject.Image FPDFPageObj_NewImageObj(HFPDFDocument hFPDFDocument)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFPageObj_NewImageObj_Native(
                    hFPDFDocument: hFPDFDocument
                    );
                if (result.IsInvalid)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }

                return result;
            }

            /// <summary>
            /// Native image matrix setter; the six doubles are the affine coefficients that place
            /// the image on the page.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFImageObj_SetMatrix))]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDFImageObj_SetMatrix_Native(
                HFPDFPageObject.Image hFPDFPageObjectImage,
                double a,
                double b,
                double c,
                double d,
                double e,
                double f);

            /// <summary>
            /// Sets the image's placement matrix and throws when PDFium reports failure.
            /// </summary>
            public static void FPDFImageObj_SetMatrix(
                HFPDFPageObject.Image hFPDFPageObjectImage,
                double a,
                double b,
                double c,
                double d,
                double e,
                double f)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                if (!FPDFImageObj_SetMatrix_Native(
                    hFPDFPageObjectImage: hFPDFPageObjectImage,
                    a: a,
                    b: b,
                    c: c,
                    d: d,
                    e: e,
                    f: f
                    ))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }

            /// <summary>
            /// Native bitmap setter; pages is a raw pointer array whose length is given by count
            /// (SizeParamIndex 1).
            /// </summary>
            [DllImport(LibraryName)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDFImageObj_SetBitmap(
                 [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1), In, Out]
                IntPtr[] pages,
                int count,
                HFPDFPageObject.Image imageObject,
                HFPDFBitmap bitmap);

            /// <summary>
            /// Attaches a bitmap to an image object. The loaded page handles are passed as raw
            /// pointers, because the native call takes an array of page pointers.
            /// </summary>
            public static void FPDFImageObj_SetBitmap(
                HFPDFPage[] loadedPages,
                HFPDFPageObject.Image hFPDFPageObjectImage,
                HFPDFBitmap hFPDFBitmap)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                // DangerousGetHandle takes out the raw pointers, and with them the handles'
                // protection against release during the call is lost.
                var success = FPDFImageObj_SetBitmap(
                    pages: loadedPages.Select(x => x.DangerousGetHandle()).ToArray(),
                    count: loadedPages.Length,
                    imageObject: hFPDFPageObjectImage,
                    bitmap: hFPDFBitmap
                    );

                // Keeps the page array, and so its handles, reachable until after the native call,
                // so the raw pointers stay valid while PDFium uses them.
                GC.KeepAlive(loadedPages);

                if (!success)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }

            /// <summary>
            /// Native bitmap getter for an image object.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFImageObj_GetBitmap))]
            private static extern HFPDFBitmap FPDFImageObj_GetBitmap_Native(HFPDFPageObject.Image hFPDFPageObjectImage);
            /// <summary>
            /// Returns null instead of throwing when the image has no bitmap PDFium can render;
            /// PrepareForMethodCall is not called, since no exception is built here.
            /// </summary>
            public static HFPDFBitmap? FPDFImageObj_GetBitmap(HFPDFPageObject.Image hFPDFPageObjectImage)
            {
                var result = FPDFImageObj_GetBitmap_Native(
                    hFPDFPageObjectImage: hFPDFPageObjectImage
                    );
                if (result.IsInvalid)
                { return null; }

                return result;
            }
            #endregion




            #region Paths

            /// <summary>
            /// Native path creation starting at point (x, y).
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFPageObj_CreateNewPath))]
            private static extern HFPDFPageObject.Path FPDFPageObj_CreateNewPath_Native(float x, float y);
            /// <summary>
            /// Creates a new path object and throws on an invalid handle.
            /// </summary>
            public static HFPDFPageObject.Path FPDFPageObj_CreateNewPath(float x, float y)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFPageObj_CreateNewPath_Native(x: x, y: y);
                if (result.IsInvalid)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return result;
            }

            /// <summary>
            /// Overload that takes the starting point as an FPDF_POINTF.
            /// </summary>
            public static HFPDFPageObject.Path FPDFPageObj_CreateNewPath(FPDF_POINTF point) => FPDFPageObj_CreateNewPath(x: point.X, y: point.Y);

            /// <summary>
            /// Native rectangle path; the arguments are the lower-left corner plus width and
            /// height, not two corners.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFPageObj_CreateNewRect))]
            private static extern HFPDFPageObject.Path FPDFPageObj_CreateNewRect_Native(
                float left, float bottom, float width, float height);
            /// <summary>
            /// Creates a rectangular path object and throws on an invalid handle.
            /// </summary>
            public static HFPDFPageObject.Path FPDFPageObj_CreateNewRect(float left, float bottom, float width, float height)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var result = FPDFPageObj_CreateNewRect_Native(left: left, bottom: bottom, width: width, height: height);
                if (result.IsInvalid)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return result;
            }

            /// <summary>
            /// Passes the rectangle's Left and Bottom with its Width and Height, matching the
            /// corner-plus-size form of the native call.
            /// </summary>
            public static HFPDFPageObject.Path FPDFPageObj_CreateNewRect(FPDF_RECTF rectangle) =>
                FPDFPageObj_CreateNewRect(
                    left: rectangle.Left,
                    bottom: rectangle.Bottom,
                    width: rectangle.Width,
                    height: rectangle.Height);


            /// <summary>
            /// Native stroke colour setter, which takes its channels in RGBA order.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFPageObj_SetStrokeColor))]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDFPageObj_SetStrokeColor_Native(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                byte red,
                byte green,
                byte blue,
                byte alpha);
            /// <summary>
            /// Takes the channels in ARGB order and reorders them through named arguments for the
            /// RGBA native call; a false result throws.
            /// </summary>
            public static void FPDFPageObj_SetStrokeColor(HFPDFPageObject.Path hFPDFPageObjectPath, byte a, byte r, byte g, byte b)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                if (!FPDFPageObj_SetStrokeColor_Native(
                    hFPDFPageObjectPath: hFPDFPageObjectPath,
                    red: r,
                    green: g,
                    blue: b,
                    alpha: a))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }

            /// <summary>
            /// Splits a System.Drawing.Color into channels.
            /// </summary>
            public static void FPDFPageObj_SetStrokeColor(HFPDFPageObject.Path hFPDFPageObjectPath, System.Drawing.Color color) =>
                FPDFPageObj_SetStrokeColor(
                    hFPDFPageObjectPath: hFPDFPageObjectPath,
                    a: color.A,
                    r: color.R,
                    g: color.G,
                    b: color.B);

            /// <summary>
            /// Unpacks a packed ARGB value first: 0x80FF0000 becomes alpha 128, red 255, green 0,
            /// blue 0.
            /// </summary>
            public static void FPDFPageObj_SetStrokeColor(HFPDFPageObject.Path hFPDFPageObjectPath, uint argb)
            { FPDFPageObj_SetStrokeColor(hFPDFPageObjectPath, FPDF_FromARGB(argb)); }

            /// <summary>
            /// Native stroke colour getter; each channel comes back as a uint.
            /// </summary>
            [DllImport(LibraryName)]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDFPageObj_GetStrokeColor(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                out uint red,
                out uint green,
                out uint blue,
                out uint alpha);
            /// <summary>
            /// Reads the stroke colour and clips each uint channel to 0..255 before the byte cast,
            /// so an out-of-range value gives 255 instead of wrapping around.
            /// </summary>
            public static System.Drawing.Color FPDFPageObj_GetStrokeColor(HFPDFPageObject.Path hFPDFPageObjectPath)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                if (!FPDFPageObj_GetStrokeColor(
                   hFPDFPageObjectPath: hFPDFPageObjectPath,
                   red: out var r,
                   green: out var g,
                   blue: out var b,
                   alpha: out var a))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }

                return Color.FromArgb(
                    alpha: (byte)a.ClipBetween(byte.MinValue, byte.MaxValue),
                    red: (byte)r.ClipBetween(byte.MinValue, byte.MaxValue),
                    green: (byte)g.ClipBetween(byte.MinValue, byte.MaxValue),
                    blue: (byte)b.ClipBetween(byte.MinValue, byte.MaxValue)
                    );
            }


            /// <summary>
            /// Native stroke width setter.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFPageObj_SetStrokeWidth))]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool FPDFPageObj_SetStrokeWidth_Native(HFPDFPageObject.Path hFPDFPageObjectPath, float width);
            /// <summary>
            /// Sets the path's stroke width and throws if PDFium rejects it.
            /// </summary>
            public static void FPDFPageObj_SetStrokeWidth(HFPDFPageObject.Path hFPDFPageObjectPath, float width)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                if (!FPDFPageObj_SetStrokeWidth_Native(
                    hFPDFPageObjectPath: hFPDFPageObjectPath,
                    width: width))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }


            /// <summary>
            /// Native child lookup inside a form object; like FPDFPage_GetObject, it returns a raw
            /// pointer.
            /// </summary>
            [DllImport(LibraryName, EntryPoint = nameof(FPDFFormObj_GetObject))]
            private static extern IntPtr FPDFFormObj_GetObject_Native(
                HFPDFPageObject hFPDFFormObj, int index);
            /// <summary>
            /// Fetches the child at index from a form object, wrapped in the same way as
            /// FPDFPage_GetObject; a zero pointer, for example for an index out of range, throws.
            /// </summary>
            public static HFPDFPageObject FPDFFormObj_GetObject(
                HFPDFPageObject hFPDFFormObj, int index)
            {
                // Only an assertion: a handle that is not a form object still reaches the native
                // call if the assertion does not stop execution.
                Assert.That(hFPDFFormObj is HFPDFPageObject.Form,
                    $"{nameof(hFPDFFormObj)} is {nameof(HFPDFPageObject.Form)}");

                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();

                var resultPtr = FPDFFormObj_GetObject_Native(hFPDFFormObj: hFPDFFormObj, index: index);
                if (resultPtr == System.IntPtr.Zero)
                { throw PDFiumMethodFailedExceptionTools.ForThisMethod(); }

                return HFPDFPageObject.CreateHandleForPDFiumOwnedPageObject(resultPtr);
            }

            #endregion
        }
    }
}
