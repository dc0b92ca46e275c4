/*
 * Provides the native-interop plumbing that the PDFium document wrapper builds on. SafeHandle
 * subclasses close or destroy PDFium objects, static registries map small integer IDs to managed
 * streams and pending exceptions, and sequentially laid out context structs carry those IDs.
 * Helpers turn PDFium error codes into exceptions. The static constructor of API runs first: it
 * creates the logger, holds the callback delegates in static fields, and finally initialises the
 * native library through PDFiumLibraryWrapper. FPDFPage_InsertPath shows the usual flow: create an
 * owned page-object handle, configure it through native calls, then hand ownership to a page,
 * disposing the handle if any step throws.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Microsoft.Win32.SafeHandles;

using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;

using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;

using log4net;

using Path = Lornetec.PDF.Common.Drawing.Path;
using PdfSize = Lornetec.PDF.Common.Primitives.Size;

namespace Lornetec.PDF.PDFium
{
    /// <summary>
    /// Disposable class for a PDF file loaded into this library, allowing the rendering and export of the PDF.
    /// </summary>
    public partial class PDFiumDocument : LockableDisposableBase
    {
        internal static partial class API
        {
            /// <summary>
            /// Initialise and load the native library.
            /// </summary>
            static API()
            {
                // Log must be assigned before LibraryWrapper is constructed on the last line,
                // because the PDFiumLibraryWrapper constructor writes to Log; moving that line
                // above this one would hit a null logger.
                Log = LogManager.GetLogger(typeof(API));
                // Storing the method-group delegates in static fields keeps them reachable for the
                // lifetime of the type, which a function pointer handed to native code needs; a
                // delegate created only for one call could be collected while native code still
                // holds its pointer.
                ReadDataCallback = FPDF_LoadCustomDocument_ReadData;
                // Thread-safe map from a pointer-sized key to a captured Exception; it is static,
                // so entries from every document and every thread share the same map.
                _streamWriteExceptionByStreamPtr = new ConcurrentDictionary<IntPtr, Exception>();
                WriteStreamCallbackDelegate = WriteStreamCallback;
                // Creating the wrapper calls FPDF_InitLibrary, so the native library is
                // initialised the first time anything on API is touched, and only once per
                // application domain, since a static constructor runs once.
                LibraryWrapper = new PDFiumLibraryWrapper();
            }

            /// <summary>
            /// Owns its annotation handle (base(true)), so disposing or finalizing it calls
            /// FPDFPage_CloseAnnot; a handle of zero or -1 counts as invalid and is never released.
            /// </summary>
            public sealed class HFPDFAnnotation : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFAnnotation()
                    : base(true)
                {
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    FPDFPage_CloseAnnot(handle);
                    return true;
                }
            }

            /// <summary>
            /// Constructed with ownsHandle false, so SafeHandle never calls ReleaseHandle for it
            /// and the override below only satisfies the abstract member; HFPDFDest follows the
            /// same pattern.
            /// </summary>
            public sealed class HFPDFBookmark : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFBookmark()
                    : base(false)
                {
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    // nothing to release here, as HFPDFBookmark instances do not
                    // own their handles, as they're owned by PDFium itself.
                    return true;
                }
            }

            public sealed class HFPDFDest : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFDest()
                    : base(false)
                {
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    // nothing to release here, as HFPDFDest instances do not
                    // own their handles, as they're owned by PDFium itself.
                    return true;
                }
            }

            /// <summary>
            /// Manages exception throwing/retriving/clearing between managed and unmanaged code.
            /// </summary>
            private static class PDFiumExceptionTroubleshooter
            {
                /// <summary>
                /// Maps a raw FPDF_DOCUMENT pointer value to a delegate that throws a deferred
                /// exception, so the exception can be raised later on the managed side.
                /// </summary>
                private static readonly ConcurrentDictionary<IntPtr, Action> _fpdfDocToThrow =
                    new ConcurrentDictionary<IntPtr, Action>();

                /// <summary>
                /// TryAdd keeps the first thrower if one is already registered for the same
                /// pointer; the boolean result tells the caller whether theirs was stored.
                /// </summary>
                public static bool AddExceptionForDocument(HFPDFDocument hFPDFDocument, Action exceptionThrower) =>
                    _fpdfDocToThrow.TryAdd(hFPDFDocument.DangerousGetHandle(), exceptionThrower);

                public static Action GetExceptionForDocument(IntPtr docHandle)
                {
                    // Removes as it reads, so each registered thrower is handed out at most once
                    // and a second call for the same handle returns null; invoking it is left to
                    // the caller.
                    return _fpdfDocToThrow.TryRemove(docHandle, out Action theExceptionThrower)
                        ? theExceptionThrower
                        : null;
                }
            }

            /// <summary>
            /// Keeps track of the stream that is being used in unmanged code with PDFium.
            /// </summary>
            private static class PDFiumResourceManager
            {
                /// <summary>
                /// A managed Stream cannot be placed in a struct handed to native code, so each one
                /// is stored here under an integer ID; only that pointer-sized ID needs to cross
                /// into native code, and TryGetResourceStream turns it back into the Stream.
                /// </summary>
                private static readonly ConcurrentDictionary<IntPtr, Stream> _idToResourceStream =
                    new ConcurrentDictionary<IntPtr, Stream>();

                /// <summary>
                /// Last ID issued; the first call to AddResourceStream yields 1, so IntPtr.Zero is
                /// not issued until the counter wraps past int.MaxValue and climbs back through the
                /// negative values.
                /// </summary>
                private static int nextResourceID = 0;

                public static IntPtr AddResourceStream(Stream resourceStream)
                {
                    IntPtr resourceID;
                    do
                    {
                        // Interlocked.Increment gives each concurrent caller a distinct number,
                        // and the int converts implicitly to IntPtr. The loop repeats only if
                        // TryAdd finds the ID still in use, which can happen once the counter has
                        // wrapped around onto an ID that was never released.
                        resourceID = Interlocked.Increment(ref nextResourceID);
                    } while (_idToResourceStream.TryAdd(resourceID, resourceStream) == false);

                    return resourceID;
                }

                public static Stream TryGetResourceStream(IntPtr resourceID)
                {
                    // Returns null rather than throwing for an unknown or already released ID, so
                    // callers must check for null.
                    return _idToResourceStream.TryGetValue(resourceID, out Stream resourceStream)
                        ? resourceStream
                        : null;
                }

                public static bool TryReleaseResourceStream(IntPtr resourceID)
                {
                    // Removes the mapping without disposing the stream, leaving its lifetime with
                    // whoever supplied it; RemoveAndClearResourceStream is the variant that also
                    // closes it.
                    return _idToResourceStream.TryRemove(resourceID, out _);
                }

                public static bool RemoveAndClearResourceStream(IntPtr resourceID)
                {
                    // An unknown or already removed ID returns false and disposes nothing, so a
                    // second call for the same ID has no effect.
                    if (_idToResourceStream.TryRemove(resourceID, out Stream resourceStream) == false)
                    {
                        return false;
                    }

                    // Ensure any underlying stream is closed before the FPDF_DOCUMENT is closed.
                    try
                    {
                        resourceStream.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // A Dispose failure is reported through Assert and then swallowed, so the
                        // method still returns true and the ID stays removed.
                        Assert.That(false, "Unhandled error disposing internal stream.");
                    }

                    return true;
                }
            }

            /// <summary>
            /// Sequential layout makes the marshaler lay the fields out in declaration order to
            /// match a native struct, and as a class it is passed by reference; reordering,
            /// removing or retyping a field changes the native layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private class SaveDocumentContext
            {
                public uint version;
                /// <summary>
                /// Pointer-sized IDs rather than managed references, so the struct stays
                /// marshalable.
                /// </summary>
                public IntPtr savedFPDFDocID;
                public IntPtr readStreamDelegateWriteStreamID;
            }

            /// <summary>
            /// Same sequential-layout rule as SaveDocumentContext: version, then the stream ID,
            /// then the function pointer, in exactly this order.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private class FileWriteContext
            {
                public int version;

                /// <summary>
                /// Pointer-sized write-stream key; the Stream itself lives in
                /// PDFiumWriteStreamManager, which issues IDs of this type.
                /// </summary>
                public IntPtr writeStreamID;

                /// <summary>
                /// Write function pointer.
                /// This has the form:
                /// public delegate int FPDF_FILEWRITE_WriteBlock(
                ///		FileWriteContext pThis,
                ///		IntPtr data,
                ///		uint size);
                /// </summary>
                public IntPtr writeBlock;
            }

            /// <summary>
            /// Keeps track of the stream that is being used in unmanged code with PDFium.
            /// </summary>
            private static class PDFiumWriteStreamManager
            {
                /// <summary>
                /// Separate from PDFiumResourceManager, with its own counter starting at 1, so the
                /// same numeric ID can exist in both maps; an ID only means something to the
                /// manager that issued it.
                /// </summary>
                private static readonly ConcurrentDictionary<IntPtr, Stream> _idToWriteStream =
                    new ConcurrentDictionary<IntPtr, Stream>();

                private static int nextResourceID = 0;

                public static IntPtr AddWriteStream(Stream writeStream)
                {
                    IntPtr writeStreamID;
                    do
                    {
                        // Same allocation scheme as AddResourceStream: an atomic increment,
                        // retried only while the ID is still occupied.
                        writeStreamID = Interlocked.Increment(ref nextResourceID);
                    } while (_idToWriteStream.TryAdd(writeStreamID, writeStream) == false);

                    return writeStreamID;
                }

                public static Stream TryGetWriteStream(IntPtr resourceID)
                {
                    return _idToWriteStream.TryGetValue(resourceID, out Stream resourceStream)
                        ? resourceStream
                        : null;
                }

                public static bool TryReleaseWriteStream(IntPtr resourceID)
                {
                    // Removing never disposes the write stream; the caller that added it keeps
                    // ownership.
                    return _idToWriteStream.TryRemove(resourceID, out _);
                }
            }

            /// <summary>
            /// Helpful utility for turning pdf-specific error codes into readable exceptions.
            /// </summary>
            public static class PDFiumMethodFailedExceptionTools
            {
                private static MethodInfo _setLastErrorMethodInfo;

                static PDFiumMethodFailedExceptionTools()
                {
                    // Reflection is needed because SetLastWin32Error is not public; the MethodInfo
                    // is looked up once, when this class is first used.
                    _setLastErrorMethodInfo = typeof(Marshal)
                        .GetMethod("SetLastWin32Error", BindingFlags.Static | BindingFlags.NonPublic);
                }

                [DllImport("pdfium", EntryPoint = "FPDF_GetLastError")]
                private static extern int FPDF_GetLastError();

                public static /* win32_error_code */ int GetLastError()
                {
                    // On Windows the marshaler's saved last-error value is read; on other
                    // platforms PDFium's own FPDF_GetLastError is called directly.
                    if (Lornetec.Utilities.NetStandard.Utils.IsPlatformWindows)
                    {
                        return Marshal.GetLastWin32Error();
                    }
                    else
                    {
                        return FPDF_GetLastError();
                    }
                }

                private static void SetLastErrorToZero()
                {
                    // Invokes the static method with the single argument 0, resetting the stored
                    // last error for the calling thread.
                    _setLastErrorMethodInfo.Invoke(null, new object[1] { 0 });
                }

                public static void PrepareForMethodCall()
                {
                    // On .NET Core the method returns without resetting; on other runtimes the
                    // stored error is cleared, so that a code left by an earlier call is not read
                    // back as this call's failure.
                    if (Lornetec.Utilities.NetStandard.Utils.IsNetCore == true)
                    {
                        return;
                    }

                    SetLastErrorToZero();
                }

                public static PDFiumMethodFailedException ForMethod(string methodName)
                {
                    // The code is read before anything else in this method runs, then cast to
                    // FPDFErrorCode; a value matching no named member falls to the default branch.
                    int errorCode = GetLastError();

                    switch ((FPDFErrorCode)errorCode)
                    {
                        // A zero code after a reported failure still yields an exception, classed
                        // as UnknownError, so callers always get something to throw.
                        case FPDFErrorCode.FPDF_ERR_SUCCESS:
                            return new PDFiumMethodFailedException(
                                methodName,
                                PdfiumErrorKind.UnknownError,
                                errorCode,
                                "GetLastError() gave us `0`, meaning that no error code was given. ");

                        case FPDFErrorCode.FPDF_ERR_UNKNOWN:
                            return new PDFiumMethodFailedException(
                                methodName,
                                PdfiumErrorKind.UnknownError,
                                errorCode,
                                "GetLastError() was FPDF_ERR_UNKNOWN, indicating an unknown error occurred.");

                        case FPDFErrorCode.FPDF_ERR_FILE:
                            return new PDFiumMethodFailedException(
                                methodName,
                                PdfiumErrorKind.FileAccessError,
                                errorCode,
                                "GetLastError() was FPDF_ERR_FILE, indicating an error with accessing a file (e.g. not found or not accessible).");

                        case FPDFErrorCode.FPDF_ERR_FORMAT:
                            return new PDFiumMethodFailedException(
                                methodName,
                                PdfiumErrorKind.PDFFormatError,
                                errorCode,
                                "GetLastError() was FPDF_ERR_FORMAT, indicating an error parsing the file as a PDF (indicating e.g. corruption).");

                        case FPDFErrorCode.FPDF_ERR_PASSWORD:
                            return new PDFiumMethodFailedException(
                                methodName,
                                PdfiumErrorKind.PasswordRequired,
                                errorCode,
                                "GetLastError() was FPDF_ERR_PASSWORD, indicating that the document is password protected, and that the password is incorrect (if one was given).\n" +
                                "From the PDFium sources, it looks like this should only be thrown at document load time.");

                        case FPDFErrorCode.FPDF_ERR_SECURITY:
                            return new PDFiumMethodFailedException(
                                methodName,
                                PdfiumErrorKind.UnsupportedEncryptionError,
                                errorCode,
                                "GetLastError() was FPDF_ERR_SECURITY, indicating that the document uses an encryption method or security protocol not supported by PDFium.\n" +
                                "From the PDFium sources, it looks like this should only be thrown at document load time.");

                        case FPDFErrorCode.FPDF_ERR_PAGE:
                            return new PDFiumMethodFailedException(
                                methodName,
                                PdfiumErrorKind.PageReadError,
                                errorCode,
                                "GetLastError() was FPDF_ERR_PAGE, indicating that the given page was not found or otherwise could not be read.");

                        // Any value not matched above maps to UnknownError, with the raw number
                        // kept in the exception.
                        default:
                            return new PDFiumMethodFailedException(
                                methodName,
                                PdfiumErrorKind.UnknownError,
                                errorCode,
                                "An unknown error code was received.\n" +
                                "It's possible that our code called a Win32 method in between the PDFium method call and creating this exception (which yields undefined behaviour). Otherwise, PDFium gave us a weird error code.");
                    }
                }

                public static PDFiumMethodFailedException ForThisMethod(
                    [CallerMemberName] string callerMethodName = null)
                {
                    // The compiler fills callerMethodName with the calling member's name, so a
                    // call made from a method named Render produces an exception naming "Render";
                    // only an explicit null becomes "Unknown".
                    return ForMethod(callerMethodName ?? "Unknown");
                }

                public static PDFiumMethodFailedException CustomError(
                    string methodName,
                    string description)
                {
                    // The error kind is always UnknownError and the code 0, because the failure
                    // was detected in managed code rather than reported by PDFium.
                    return new PDFiumMethodFailedException(
                        methodName,
                        PdfiumErrorKind.UnknownError,
                        0, // no error code from actual PDFium methods
                        description);
                }

                public static string MessageFor(
                    string methodName,
                    PdfiumErrorKind pdfiumError,
                    int errorCode,
                    string description,
                    IOException streamReadError)
                {
                    StringBuilder sb = new StringBuilder();

                    // For methodName "Save", kind FileAccessError and code N with no stream error,
                    // the text is "Save failed with error kind FileAccessError (code N):" followed
                    // by a newline and the description. With a stream error, that error's message
                    // comes first and the description follows under its own heading.
                    sb.Append(methodName);
                    sb.Append(" failed with error kind " + pdfiumError + " (code " + errorCode + ")");
                    sb.Append(streamReadError == null
                        ? ":\n" + description
                        : ", due to stream read failure:\n" + streamReadError.Message +
                          "\n\nPDFium error description:\n" + description);

                    return sb.ToString();
                }
            }

            public struct FS_TEXT_MATRIX
            {
                public readonly float A;
                public readonly float B;
                public readonly float C;
                public readonly float D;
                public readonly float E;
                public readonly float F;

                /// <summary>
                /// Builds only the 2x2 linear part; E and F do not enter the result. With transpose
                /// left true, B and C swap places, so A=1, B=2, C=3, D=4 becomes (1, 3, 2, 4); with
                /// false the fields pass through in order.
                /// </summary>
                public InnerAffineTransform AsInnerAffineTransform(bool transpose = true)
                {
                    if (!transpose)
                    {
                        return new InnerAffineTransform(A, B, C, D);
                    }

                    return new InnerAffineTransform(A, C, B, D);
                }
            }

            public struct FPDF_EXT_CHARINFO
            {
                public readonly int MatrixId;
                public readonly FS_TEXT_MATRIX Matrix;
                public readonly FS_TEXT_RECTF CharacterBox;
                public readonly FS_TEXT_POINTF Origin;
                public readonly int IsGenerated;
                public readonly uint ColorARGB;
                public readonly int FontId;
                public readonly int FontCharIndex;
                public readonly float RawFontSize;
                public readonly uint Unicode;
                public readonly uint Charcode;

                #region Generic equality stuff

                /// <summary>
                /// Compares the origin, matrix ID, generated flag, font ID, char code, Unicode
                /// value and the four box edges. Matrix, ColorARGB, FontCharIndex and RawFontSize
                /// are not compared, so two values differing only in those fields are equal. Floats
                /// go through Equals, so the match is exact and NaN equals NaN.
                /// </summary>
                bool Equals(FPDF_EXT_CHARINFO other)
                {
                    return Origin.X.Equals(other.Origin.X)
                           && Origin.Y.Equals(other.Origin.Y)
                           && MatrixId == other.MatrixId
                           && IsGenerated == other.IsGenerated
                           && FontId == other.FontId
                           && Charcode == other.Charcode
                           && Unicode == other.Unicode
                           && CharacterBox.Bottom.Equals(other.CharacterBox.Bottom)
                           && CharacterBox.Left.Equals(other.CharacterBox.Left)
                           && CharacterBox.Right.Equals(other.CharacterBox.Right)
                           && CharacterBox.Top.Equals(other.CharacterBox.Top);
                }

                public override bool Equals(object obj)
                {
                    if (ReferenceEquals(null, obj))
                    {
                        return false;
                    }

                    // The type check makes any boxed value of another type unequal; a boxed
                    // FPDF_EXT_CHARINFO is unboxed and compared field by field above.
                    return obj.GetType() == this.GetType() && Equals((FPDF_EXT_CHARINFO)obj);
                }

                public override int GetHashCode()
                {
                    // Mixes Charcode, Unicode and the truncated origin, all of which Equals
                    // compares, so equal values hash equally. The casts truncate toward zero, so
                    // origin X values of 10.2 and 10.9 both contribute 10.
                    return (((int)Charcode * 397 ^ (int)Unicode) * 397 ^ (int)Origin.X) * 397 ^ (int)Origin.Y;
                }

                public static bool operator ==(FPDF_EXT_CHARINFO left, FPDF_EXT_CHARINFO right)
                {
                    // The two-argument Equals resolves to the static object.Equals, which boxes
                    // both operands and reaches the Equals(object) override.
                    return Equals(left, right);
                }

                public static bool operator !=(FPDF_EXT_CHARINFO left, FPDF_EXT_CHARINFO right)
                {
                    return !Equals(left, right);
                }

                #endregion
            }

            /// <param name="path">in PP units/points.</param>
            /// <param name="transform">in PDF units/points.</param>
            public static HFPDFPageObject.Path FPDFPage_InsertPath(
                HFPDFPage hFPDFPage,
                Path path,
                AffineTransform transform,
                AffineTransform changeOfBasis)
            {
                // The parameter type Path is the drawing model type from the using alias, while
                // the return type HFPDFPageObject.Path is a handle. The assert expects only a null
                // or identity transform, yet a non-identity transform is still applied further
                // down.
                Assert.That(
                    transform == null || transform == AffineTransform.Identity,
                    "paths shouldn't have transforms anymore");
                // PDFium creates a path at a starting point, so the start of the first subpath is
                // used, or (0, 0) when the path has no subpaths, in which case the loop below adds
                // nothing.
                Point firstPoint = path.Subpaths.Count == 0
                    ? new Point(0, 0)
                    : path.Subpaths[0].Start;
                HFPDFPageObject.Path hFPDFPageObjectPath =
                    FPDFPageObj_CreateNewPath(ConvertPointToFPDF_POINTF(firstPoint, changeOfBasis));
                // From here until the insert, the handle owns the native object, so on any failure
                // the catch below disposes it and ReleaseHandle destroys that object.
                try
                {
                    // No Fill gives NoFill, a fill with FillMode.Winding gives Winding, and any
                    // other fill mode gives Alternate; stroking is turned on exactly when Stroke
                    // is non-null, independent of the fill.
                    PathConstants.FillMode fillMode = path.Fill == null
                        ? PathConstants.FillMode.NoFill
                        : path.Fill.FillMode == FillMode.Winding
                            ? PathConstants.FillMode.Winding
                            : PathConstants.FillMode.Alternate;
                    FPDFPath_SetDrawMode(hFPDFPageObjectPath, fillMode, strokeEnabled: path.Stroke != null);

                    if (path.Fill != null)
                    {
                        FPDFPageObj_SetFillColor(hFPDFPageObjectPath, path.Fill.Color);
                    }

                    if (path.Stroke != null)
                    {
                        FPDFPageObj_SetStrokeColor(hFPDFPageObjectPath, path.Stroke.Color);
                        // LineWidth is narrowed to float for the native call.
                        FPDFPageObj_SetStrokeWidth(hFPDFPageObjectPath, (float)path.Stroke.LineWidth);

                        // We're only setting `FPDFPageObj_SetLineCap` here since `FPDFPath_SetDrawMode`
                        // only allows for the line to be joined by miters and doesn't differentiate between
                        // square and flat caps. See https://pdfium.googlesource.com/pdfium/+/d537b12e45adf6c462dd71cdadd7f2f48ca85abc/public/fpdf_edit.h#941

                        FPDFPageObj_SetLineCap(hFPDFPageObjectPath, path.Stroke.Cap);

                        // Line join support is missing from documented PDFium's FPDF_PAGEOBJECT method signatures, but it is present in the actual
                        // PDFium source code. PDFium continues to evolve and their API documentation is sometimes out of date and sparse
                        // so we will add support for this new method as directly from the method's source. See https://pdfium.googlesource.com/pdfium/+/2f4bbecc010971a1d0dd35b1b88e039ade21fbd7%5E%21/#F7

                        FPDFPageObj_SetLineJoin(hFPDFPageObjectPath, path.Stroke.Join);
                    }

                    FPDFPageObj_SetBlendMode(hFPDFPageObjectPath, path.BlendMode);

                    // Only a non-identity transform is sent, converted with the change of basis;
                    // for null or identity no matrix call is made.
                    if (transform != null && transform != AffineTransform.Identity)
                    {
                        FPDFPath_SetMatrix(hFPDFPageObjectPath, FPDF_MATRIXF.FromAffineTransform(transform, changeOfBasis, true));
                    }

                    // Tracks whether a MoveTo can be skipped. Once any subpath has been closed the
                    // flag stays true, and a later subpath that begins where the previous one
                    // ended continues from that point. For example, a closed square ending at
                    // (0,0) followed by a subpath starting at (0,0) emits no MoveTo, while the
                    // first subpath always gets one, even though the path was created at that same
                    // point.
                    bool wasLastSubpathClosed = false;
                    Point lastPoint = firstPoint;
                    foreach (Subpath subpath in path.Subpaths)
                    {
                        if (wasLastSubpathClosed == false || lastPoint != subpath.Start)
                        {
                            FPDFPath_MoveTo(hFPDFPageObjectPath, ConvertPointToFPDF_POINTF(subpath.Start, changeOfBasis));
                        }

                        foreach (Segment segment in subpath.Segments)
                        {
                            // Any segment that is not a Line is asserted to be a Bezier and then
                            // cast; the cast throws for any other segment type, and the catch then
                            // disposes the handle.
                            if (segment is Segment.Line)
                            {
                                FPDFPath_LineTo(hFPDFPageObjectPath, ConvertPointToFPDF_POINTF(segment.End, changeOfBasis));
                            }
                            else
                            {
                                Assert.That(
                                    segment is Segment.Bezier,
                                    "segment is Segment.Bezier");
                                Segment.Bezier bezier = (Segment.Bezier)segment;
                                // The points are passed in the order start control point, end
                                // control point, then the segment end, all through the same change
                                // of basis as the start points.
                                FPDFPath_BezierTo(
                                    hFPDFPageObjectPath,
                                    ConvertPointToFPDF_POINTF(bezier.StartControlPoint, changeOfBasis),
                                    ConvertPointToFPDF_POINTF(bezier.EndControlPoint, changeOfBasis),
                                    ConvertPointToFPDF_POINTF(segment.End, changeOfBasis));
                            }
                        }

                        if (subpath.IsClosed)
                        {
                            FPDFPath_Close(hFPDFPageObjectPath);
                            wasLastSubpathClosed = true;
                        }

                        lastPoint = subpath.End;
                    }

                    // Ownership moves to the page here; from then on the handle no longer destroys
                    // the native object, but the returned instance still refers to it.
                    hFPDFPageObjectPath.InsertIntoPageAndReleaseOwnership(hFPDFPage);

                    return hFPDFPageObjectPath;
                }
                catch
                {
                    // Disposing destroys the half-built native object, unless ownership had
                    // already been given up, in which case ReleaseHandle skips the destroy.
                    hFPDFPageObjectPath.Dispose();
                    throw;
                }
            }

            // ReSharper disable once InconsistentNaming - easier to have this match the PDFium method name
            public static Rectangle<int>? FPDF_GetGlyphCharBox(HUnownedFPDFFont hFpdfFont, char unicode)
            {
                // A zero return means no box was obtained, and the method returns null. The native
                // call yields left, bottom, right, top, while the Rectangle constructor takes
                // left, right, top, bottom.
                if (FPDF_GetGlyphCharBoxNative(hFpdfFont, unicode, out int left, out int bottom, out int right,
                    out int top) == 0)
                {
                    return default(Rectangle<int>?);
                }

                return new Rectangle<int>(left, right, top, bottom);
            }

            #region PRIVATE MARSHAL HELPERS

            /// <summary>
            /// Height is returned for no rotation or a 180-degree rotation, and Width for any other
            /// rotation; for example, a 600x800 size with any other rotation gives 600.
            /// </summary>
            private static float GetLongSide(PdfSize size, PageRotation rotation)
            {
                if (rotation == PageRotation.NoRotation || rotation == PageRotation.Clockwise180Degrees)
                {
                    return size.Height;
                }

                return size.Width;
            }

            internal static FPDF_POINTF ConvertPointToFPDF_POINTF(Point point, AffineTransform changeOfBasis)
            {
                // Every point conversion in this file goes through here, so all points get the
                // same change of basis.
                return FPDF_POINTF.FromPoint(
                    point,
                    changeOfBasis);
            }

            /// <summary>
            /// Owns the document handle, so disposal or finalization calls FPDF_CloseDocument once,
            /// through SafeHandle's release logic.
            /// </summary>
            public sealed class HFPDFDocument : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFDocument()
                    : base(true)
                {
                }

                /// <summary>
                /// Public overload taking the disposing flag; it suppresses finalization before the
                /// base dispose path runs, so the finalizer will not run for this instance
                /// afterwards.
                /// </summary>
                public void Dispose(bool disposing)
                {
                    GC.SuppressFinalize(this);

                    base.Dispose(disposing);
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    FPDF_CloseDocument(handle);
                    return true;
                }
            }

            /// <summary>
            /// Same ownership pattern as HFPDFDocument, releasing the page with
            /// FPDF_ClosePageNative.
            /// </summary>
            public sealed class HFPDFPage : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFPage()
                    : base(true)
                {
                }

                public void Dispose(bool disposing)
                {
                    GC.SuppressFinalize(this);

                    base.Dispose(disposing);
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    FPDF_ClosePageNative(handle);
                    return true;
                }
            }

            /// <summary>
            /// Owned bitmap handle, destroyed with FPDFBitmap_DestroyNative when released.
            /// </summary>
            public sealed class HFPDFBitmap : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFBitmap()
                    : base(true)
                {
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    FPDFBitmap_DestroyNative(handle);
                    return true;
                }
            }

            /// <summary>
            /// Owned text-page handle, closed with FPDFText_ClosePageNative when released.
            /// </summary>
            public sealed class HFPDFTextPage : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFTextPage()
                    : base(true)
                {
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    FPDFText_ClosePageNative(handle);
                    return true;
                }
            }

            /// <summary>
            /// Base for page-object handles that may or may not own the native object. Ownership is
            /// tracked twice: SafeHandle's ownsHandle decides whether ReleaseHandle runs at all,
            /// and _released lets ownership be given away later, when the object is inserted into a
            /// page.
            /// </summary>
            public abstract class HFPDFPageObject : SafeHandleZeroOrMinusOneIsInvalid
            {
                public PageObjectType Type { get; }

                private readonly bool _handleOwnershipAssumedByParent;
                /// <summary>
                /// 0 while this handle still owns a native object, and 1 once ownership is gone
                /// because it was never owned, was inserted or was destroyed; it is only changed
                /// through Interlocked.Exchange.
                /// </summary>
                private int _released = 0;

                /// <summary>
                /// Private, so only the nested subclasses can derive. A non-owning handle starts
                /// with _released at 1, which makes both ReleaseHandle and
                /// InsertIntoPageAndReleaseOwnership treat it as already given up.
                /// </summary>
                private HFPDFPageObject(PageObjectType type, bool ownsHandle)
                    : base(ownsHandle)
                {
                    Type = type;

                    _handleOwnershipAssumedByParent = ownsHandle;
                    if (_handleOwnershipAssumedByParent == false)
                    {
                        _released = 1;
                    }
                }

                public void InsertIntoPageAndReleaseOwnership(HFPDFPage hFPDFPage)
                {
                    if (_handleOwnershipAssumedByParent == false)
                    {
                        throw PDFiumMethodFailedExceptionTools.CustomError(
                            "FPDFPage_InsertObject",
                            "This page object is owned by PDFium, and cannot be inserted into a page (which requires ownership transfer).\n" +
                            "From Morgan's understanding (as of August 2017), in order to insert page objects you need to create new ones, rather than get them from other pages. This is due to the ownership semantics.");
                    }

                    // The atomic exchange lets exactly one of two racing calls, insert or release,
                    // claim the object, and the other sees 1. The flag is set before the validity
                    // check, so an invalid handle also ends up marked as released.
                    if (Interlocked.Exchange(ref _released, 1) != 0)
                    {
                        throw PDFiumMethodFailedExceptionTools.CustomError(
                            "FPDFPage_InsertObject",
                            "This page object has already been released, and cannot be inserted into a page (which requires ownership transfer).\n" +
                            "You may have already inserted it into a page, which transfers ownership to PDFium and releases the handle.");
                    }

                    if (this.IsInvalid == true)
                    {
                        throw PDFiumMethodFailedExceptionTools.CustomError(
                            "FPDFPage_InsertObject",
                            "This page object handle is invalid, and cannot be inserted into a page (which requires ownership transfer).");
                    }

                    // After the insert, finalization is suppressed; if the handle is disposed
                    // later, ReleaseHandle finds _released at 1 and leaves the object to the page.
                    FPDFPage_InsertObject(hFPDFPage, handle);
                    GC.SuppressFinalize(this);
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected sealed override bool ReleaseHandle()
                {
                    // Destroys the object only if this call flips the flag from 0 to 1, so an
                    // object that was inserted or never owned is left alone; it returns true
                    // either way.
                    if (Interlocked.Exchange(ref _released, 1) == 0)
                    {
                        FPDFPageObj_DestroyNative(handle);
                    }
                    return true;
                }

                /// <summary>
                /// Wraps a pointer that PDFium still owns, choosing the subclass from the native
                /// type so callers can branch on the C# type or on Type; the wrapper never destroys
                /// the object.
                /// </summary>
                public static HFPDFPageObject CreateHandleForPDFiumOwnedPageObject(IntPtr hFPDFPageObject)
                {
                    Assert.That(
                        ((hFPDFPageObject != IntPtr.Zero) && (hFPDFPageObject.ToInt64() != -1)),
                        "Invalid hFPDFPageObject handle given to HFPDFPageObject.Create(...)");

                    PageObjectType type = FPDFPageObj_GetTypeNative(hFPDFPageObject);

                    switch (type)
                    {
                        case PageObjectType.Unknown:
                            // The object initializer writes the protected handle field directly,
                            // because a non-owning wrapper is built around an existing pointer
                            // rather than being filled in by a native call.
                            return new Unknown(ownsHandle: false)
                            {
                                handle = hFPDFPageObject
                            };

                        case PageObjectType.Text:
                            return new Text(ownsHandle: false)
                            {
                                handle = hFPDFPageObject
                            };

                        case PageObjectType.Path:
                            return new Path(ownsHandle: false)
                            {
                                handle = hFPDFPageObject
                            };

                        case PageObjectType.Image:
                            return new Image(ownsHandle: false)
                            {
                                handle = hFPDFPageObject
                            };

                        case PageObjectType.Shading:
                            return new Shading(ownsHandle: false)
                            {
                                handle = hFPDFPageObject
                            };

                        case PageObjectType.Form:
                            return new Form(ownsHandle: false)
                            {
                                handle = hFPDFPageObject
                            };

                        // Values outside the listed PageObjectType members fall back to Unknown
                        // rather than throwing.
                        default:
                            return new Unknown(ownsHandle: false)
                            {
                                handle = hFPDFPageObject
                            };
                    }
                }

                /// <summary>
                /// Each subclass fixes its PageObjectType. The parameterless constructor owns its
                /// handle, as the marshaler needs when a native call returns a new object; the bool
                /// constructor lets CreateHandleForPDFiumOwnedPageObject build a non-owning
                /// wrapper.
                /// </summary>
                public sealed class Unknown : HFPDFPageObject
                {
                    // ReSharper disable once UnusedMember.Local - reflection requires this
                    public Unknown(bool ownsHandle)
                        : base(PageObjectType.Unknown, ownsHandle)
                    {
                    }

                    // ReSharper disable once UnusedMember.Local
                    public Unknown()
                        : this(true)
                    {
                    }
                }

                public sealed class Text : HFPDFPageObject
                {
                    // ReSharper disable once UnusedMember.Local - reflection requires this
                    public Text(bool ownsHandle)
                        : base(PageObjectType.Text, ownsHandle)
                    {
                    }

                    // ReSharper disable once UnusedMember.Local
                    public Text()
                        : this(true)
                    {
                    }
                }

                /// <summary>
                /// This is the handle type that FPDFPage_InsertPath returns; inside HFPDFPageObject
                /// the name Path refers to this class rather than to the drawing Path alias.
                /// </summary>
                public sealed class Path : HFPDFPageObject
                {
                    // ReSharper disable once UnusedMember.Local - reflection requires this
                    public Path(bool ownsHandle)
                        : base(PageObjectType.Path, ownsHandle)
                    {
                    }

                    // ReSharper disable once UnusedMember.Local
                    public Path()
                        : this(true)
                    {
                    }
                }

                public sealed class Image : HFPDFPageObject
                {
                    // ReSharper disable once UnusedMember.Local - reflection requires this
                    public Image(bool ownsHandle)
                        : base(PageObjectType.Image, ownsHandle)
                    {
                    }

                    // ReSharper disable once UnusedMember.Local
                    public Image()
                        : this(true)
                    {
                    }
                }

                public sealed class Shading : HFPDFPageObject
                {
                    // ReSharper disable once UnusedMember.Local - reflection requires this
                    public Shading(bool ownsHandle)
                        : base(PageObjectType.Shading, ownsHandle)
                    {
                    }

                    // ReSharper disable once UnusedMember.Local
                    public Shading()
                        : this(true)
                    {
                    }
                }

                public sealed class Form : HFPDFPageObject
                {
                    // ReSharper disable once UnusedMember.Local - reflection requires this
                    public Form(bool ownsHandle)
                        : base(PageObjectType.Form, ownsHandle)
                    {
                    }

                    // ReSharper disable once UnusedMember.Local
                    public Form()
                        : this(true)
                    {
                    }
                }
            }

            /// <summary>
            /// Owned clip-path handle, released with FPDF_DestroyClipPathNative.
            /// </summary>
            public sealed class HFPDFClipPath : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFClipPath()
                    : base(true)
                {
                }

                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    FPDF_DestroyClipPathNative(handle);
                    return true;
                }
            }

            public sealed partial class HFPDFFont : SafeHandleZeroOrMinusOneIsInvalid
            {
                // ReSharper disable once UnusedMember.Local - reflection requires this
                public HFPDFFont()
                    : base(true)
                {
                }
            }

            /// <summary>
            /// Ties the native library's lifetime to this object: construction initialises PDFium
            /// and disposal calls FPDF_DestroyLibrary, so PDFium calls belong between the two.
            /// </summary>
            private class PDFiumLibraryWrapper : DisposableBase
            {
                public PDFiumLibraryWrapper()
                {
                    Log.Debug("Native pdfium library file resolved to: pdfium");
                    FPDF_InitLibrary();
                }

                protected override void PerformDispose(bool disposing)
                {
                    FPDF_DestroyLibrary();
                }
            }

            #endregion PRIVATE MARSHAL HELPERS
        }
    }
}
