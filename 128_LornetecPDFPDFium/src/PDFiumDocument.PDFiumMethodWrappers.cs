using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        /// <summary>
        /// The public interface to the PDFium library, containing the raw PDFium API adapted
        /// to use C# types.
        /// </summary>
        internal static partial class API
        {
            /// <summary>
            /// Sets the line join for the specified path.
            /// </summary>
            /// <param name="hFPDFPageObjectPath">
            /// Handle to the path.
            /// </param>
            /// <param name="lineJoin">
            /// The line join of the stroke.
            /// </param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static void FPDFPageObj_SetLineJoin(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                LineJoin lineJoin
                )
            {
                // The LineJoin value is converted to the engine's constant before the overload
                // that calls the native method.
                FPDFPageObj_SetLineJoin(hFPDFPageObjectPath, PathConstants.Convert(lineJoin));
            }
            
            /// <summary>
            /// Sets the line cap for the specified path.
            /// </summary>
            /// <param name="hFPDFPageObjectPath">
            /// Handle to the path.
            /// </param>
            /// <param name="lineCap">
            /// The line cap of the stroke.
            /// </param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static void FPDFPageObj_SetLineCap(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                LineCap lineCap
                )
            {
                // The LineCap value is converted to the engine's constant in the same way.
                FPDFPageObj_SetLineCap(hFPDFPageObjectPath, PathConstants.Convert(lineCap));
            }
            
            /// <summary>
            /// Sets the fill color for the specified path.
            /// </summary>
            /// <param name="hFPDFPageObjectPath">
            /// Handle to the path.
            /// </param>
            /// <param name="a">
            /// Alpha channel value.
            /// </param>
            /// <param name="r">
            /// Red channel value.
            /// </param>
            /// <param name="g">
            /// Green channel value.
            /// </param>
            /// <param name="b">
            /// Blue channel value.
            /// </param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static void FPDFPageObj_SetFillColor(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                byte a,
                byte r,
                byte g,
                byte b
                )
            {
                // PrepareForMethodCall comes before every checked native call, so that
                // ForThisMethod can describe that call's failure.
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                // The native function takes the channels in r, g, b, a order, while this wrapper
                // takes a, r, g, b. Keep the order in this call when editing either signature.
                if (FPDFPageObj_SetFillColorNative(hFPDFPageObjectPath, r, g, b, a) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Sets the fill color for the specified path.
            /// </summary>
            /// <param name="hFPDFPageObjectPath">
            /// Handle to the path.
            /// </param>
            /// <param name="color">
            /// The desired color.
            /// </param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static void FPDFPageObj_SetFillColor(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                Color color
                )
            {
                FPDFPageObj_SetFillColor(hFPDFPageObjectPath, color.A, color.R, color.G, color.B);
            }
            
            /// <summary>
            /// Sets the fill color for the specified path.
            /// </summary>
            /// <remarks>
            /// Given the passed dword is <c>aaaaaaaarrrrrrrrggggggggbbbbbbbb</c>, the 
            /// meaning of the bits is as follows:
            /// 
            /// 24......31 : alpha channel
            /// 16......23 : red channel
            ///  8......15 : green channel
            ///  0......7  : blue channel
            /// 
            /// </remarks>
            /// <param name="hFPDFPageObjectPath">
            /// Handle to the path.
            /// </param>
            /// <param name="argb">
            /// The desired color.
            /// </param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static void FPDFPageObj_SetFillColor(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                uint argb
                )
            {
                // The packed value is split into a Color first, so all three overloads end in the
                // same native call.
                FPDFPageObj_SetFillColor(hFPDFPageObjectPath, FPDF_FromARGB(argb));
            }

            /// <summary>
            /// Gets the fill color of the given path.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <returns></returns>
            public static Color FPDFPageObj_GetFillColor(
                HFPDFPageObject.Path hFPDFPageObjectPath
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                uint red, green, blue, alpha;
                if (!FPDFPageObj_GetFillColorNative(hFPDFPageObjectPath, out red, out green, out blue, out alpha))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                // Each native channel is a uint, and it is clipped to 0–255 before the cast to
                // int, so Color.FromArgb never receives an out-of-range value. For example, 300
                // becomes 255.
                return Color.FromArgb(
                    (int)NumericExtensions.ClipBetween<uint>(alpha, 0, 255),
                    (int)NumericExtensions.ClipBetween<uint>(red, 0, 255),
                    (int)NumericExtensions.ClipBetween<uint>(green, 0, 255),
                    (int)NumericExtensions.ClipBetween<uint>(blue, 0, 255));
            }

            /// <summary>
            /// Moves to the given point.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="x"></param>
            /// <param name="y"></param>
            public static void FPDFPath_MoveTo(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                float x,
                float y
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDFPath_MoveToNative(hFPDFPageObjectPath, x, y) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Moves to the given point.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="point"></param>
            public static void FPDFPath_MoveTo(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                FPDF_POINTF point
                )
            {
                FPDFPath_MoveTo(hFPDFPageObjectPath, point.X, point.Y);
            }
            
            /// <summary>
            /// Draws a line from the current point to the given point.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="x"></param>
            /// <param name="y"></param>
            public static void FPDFPath_LineTo(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                float x,
                float y
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDFPath_LineToNative(hFPDFPageObjectPath, x, y) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Draws a line from the current point to the given point.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="point"></param>
            public static void FPDFPath_LineTo(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                FPDF_POINTF point
                )
            {
                FPDFPath_LineTo(hFPDFPageObjectPath, point.X, point.Y);
            }

            /// <summary>
            /// Draws a bezier curve from the current point, using the cubic-bezier equation. The
            /// given point give two control points (<paramref name="controlX1"/>, 
            /// <paramref name="controlY1"/>) and (<paramref name="controlX2"/>, 
            /// <paramref name="controlY2"/>) and an end point (<paramref name="finishX"/>, 
            /// <paramref name="finishY"/>) for the bezier curve.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="controlX1"></param>
            /// <param name="controlY1"></param>
            /// <param name="controlX2"></param>
            /// <param name="controlY2"></param>
            /// <param name="finishX"></param>
            /// <param name="finishY"></param>
            public static void FPDFPath_BezierTo(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                float controlX1,
                float controlY1,
                float controlX2,
                float controlY2,
                float finishX,
                float finishY
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDFPath_BezierToNative(
                        hFPDFPageObjectPath, 
                        controlX1, 
                        controlY1, 
                        controlX2,
                        controlY2,
                        finishX,
                        finishY) != true
                    )
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Draws a bezier curve from the current point, using the cubic-bezier equation. The
            /// given point gives two control points <paramref name="controlPoint1"/> and 
            /// <paramref name="controlPoint2"/> and an end point <paramref name="finishPoint"/> 
            /// for the bezier curve.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="controlPoint1"></param>
            /// <param name="controlPoint2"></param>
            /// <param name="finishPoint"></param>
            public static void FPDFPath_BezierTo(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                FPDF_POINTF controlPoint1,
                FPDF_POINTF controlPoint2,
                FPDF_POINTF finishPoint
                )
            {
                FPDFPath_BezierTo(
                    hFPDFPageObjectPath, 
                    controlPoint1.X, 
                    controlPoint1.Y,
                    controlPoint2.X,
                    controlPoint2.Y,
                    finishPoint.X,
                    finishPoint.Y);
            }

            /// <summary>
            /// Closes the current path, adding a line to the initial point.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            public static void FPDFPath_Close(
                HFPDFPageObject.Path hFPDFPageObjectPath
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDFPath_CloseNative(hFPDFPageObjectPath) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Sets the draw mode of the path.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="fillMode"></param>
            /// <param name="strokeEnabled"></param>
            public static void FPDFPath_SetDrawMode(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                PathConstants.FillMode fillMode,
                bool strokeEnabled
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDFPath_SetDrawModeNative(hFPDFPageObjectPath, fillMode, strokeEnabled) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Load an embedded font into a document to be used with any PDF text 
            /// object.
            /// </summary>
            /// <param name="hFPDFDocument"></param>
            /// <param name="fontData"></param>
            /// <param name="fontType"></param>
            /// <param name="isCIDFont"></param>
            /// <returns></returns>
            public static HFPDFFont FPDFText_LoadFont(
                HFPDFDocument hFPDFDocument, 
                byte[] fontData, 
                FontType fontType,
                bool isCIDFont
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                var hFPDFFont = FPDFText_LoadFontNative(
                    hFPDFDocument,
                    fontData,
                    (uint)fontData.Length,
                    fontType,
                    isCIDFont);
                // An invalid handle is the only failure signal for this call. Its length argument
                // is always the full length of fontData.
                if (hFPDFFont.IsInvalid)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return hFPDFFont;
            }

            /// <summary>
            /// Use this API to create a new text object loaded with a standard
            /// font.
            /// </summary>
            /// <param name="hFPDFDocument"></param>
            /// <param name="fontName"></param>
            /// <param name="fontSize"></param>
            /// <returns></returns>
            public static HFPDFPageObject.Text FPDFPageObj_NewTextObj(
                HFPDFDocument hFPDFDocument, 
                string fontName,
                float fontSize
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                var hFPDFPageObject = FPDFPageObj_NewTextObjNative(
                    hFPDFDocument, 
                    fontName,
                    fontSize);
                // An invalid handle means the text object was not created.
                if (hFPDFPageObject.IsInvalid)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return hFPDFPageObject;
            }

            /// <summary>
            /// Use this API to create a new text object loaded with font created by
            /// FPDFText_LoadFont.
            /// </summary>
            /// <param name="hFPDFDocument"></param>
            /// <param name="font"></param>
            /// <param name="fontSize"></param>
            /// <returns></returns>
            public static HFPDFPageObject.Text FPDFPageObj_CreateTextObj(
                HFPDFDocument hFPDFDocument, 
                HFPDFFont font,
                float fontSize
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                var hFPDFPageObject = FPDFPageObj_CreateTextObjNative(
                    hFPDFDocument, 
                    font,
                    fontSize);
                // An invalid handle means the text object was not created from the loaded font.
                if (hFPDFPageObject.IsInvalid)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return hFPDFPageObject;
            }
            
            /// <summary>
            /// Set the text for a text object.
            /// </summary>
            /// <param name="hFPDFPageObjectText"></param>
            /// <param name="text"></param>
            public static void FPDFText_SetText(
                HFPDFPageObject.Text hFPDFPageObjectText, 
                string text
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDFText_SetTextNative(hFPDFPageObjectText, text) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Experimental API.
            /// Get the transformation matrix of a page object.
            /// </summary>
            /// <param name="hFpdfPageObject"></param>
            /// <returns></returns>
            public static FPDF_MATRIXF FPDFFormObj_GetMatrix(
                HFPDFPageObject hFpdfPageObject
                )
            {
                var result = new FPDF_MATRIXF();
                if (FPDFFormObj_GetMatrix(hFpdfPageObject, result) == 0)
                {
                    // This method raises InvalidOperationException instead of
                    // PDFiumMethodFailedException, because it never calls PrepareForMethodCall.
                    throw new InvalidOperationException("cannot calculate form matrix");
                }
                return result;
            }
            
            public static FPDF_RECTF FPDFPage_GetMediaBox(
                HFPDFPage hFPDFPage
                )
            {
                var result = new FPDF_RECTF();
                var success = FPDFPage_GetMediaBoxNative(
                    hFPDFPage,
                    out result.Left,
                    out result.Bottom,
                    out result.Right,
                    out result.Top);

                // The engine returns the box corners in the order they are stored in the page. The
                // swap normalises them so that Left is at most Right.
                if (result.Right < result.Left)
                {
                    var temp = result.Left;
                    result.Left = result.Right;
                    result.Right = temp;
                }
                
                // The same normalisation is applied so that Bottom is at most Top.
                if (result.Top < result.Bottom)
                {
                    var temp = result.Bottom;
                    result.Bottom = result.Top;
                    result.Top = temp;
                }

                // A failed native call yields null rather than an exception, so callers must check
                // the result.
                return success ? result : null;
            }
            
            public static FPDF_RECTF FPDFPage_GetCropBox(
                HFPDFPage hFPDFPage
                )
            {
                var result = new FPDF_RECTF();
                var success = FPDFPage_GetCropBoxNative(
                    hFPDFPage,
                    out result.Left,
                    out result.Bottom,
                    out result.Right,
                    out result.Top);

                // The crop box is normalised the same way as the media box, so Left is at most
                // Right.
                if (result.Right < result.Left)
                {
                    var temp = result.Left;
                    result.Left = result.Right;
                    result.Right = temp;
                }
                
                // Bottom is at most Top after this swap.
                if (result.Top < result.Bottom)
                {
                    var temp = result.Bottom;
                    result.Bottom = result.Top;
                    result.Top = temp;
                }
                
                // Null signals failure here as well; no exception is raised.
                return success ? result : null;
            }

            public static void FPDFPage_SetMediaBox(
                HFPDFPage hFPDFPage,
                FPDF_RECTF box
                )
            {
                FPDFPage_SetMediaBoxNative(hFPDFPage, box.Left, box.Bottom, box.Right, box.Top);
            }

            public static void FPDFPage_SetCropBox(
                HFPDFPage hFPDFPage,
                FPDF_RECTF box
                )
            {
                FPDFPage_SetCropBoxNative(hFPDFPage, box.Left, box.Bottom, box.Right, box.Top);
            }
            
            /// <summary>
            /// Transform the whole path by <paramref name="matrix"/>.
            /// </summary>
            /// <param name="hFPDFPageObject"></param>
            /// <param name="matrix"></param>
            public static void FPDFPageObj_TransformClipPath(
                HFPDFPageObject hFPDFPageObject, 
                FPDF_MATRIX matrix)
            {
                FPDFPageObj_TransformClipPath(
                    hFPDFPageObject,
                    matrix.A,
                    matrix.B,
                    matrix.C,
                    matrix.D,
                    matrix.E,
                    matrix.F);
            }
            
            public static HFPDFClipPath FPDF_CreateClipPath(FPDF_RECTF rectangle)
            {
                return FPDF_CreateClipPath(
                    rectangle.Left, rectangle.Bottom, rectangle.Right, rectangle.Top);
            }

            /// <summary>
            /// Import all pages from a source document to another.
            /// </summary>
            /// <param name="destinationHFPDFDocument"></param>
            /// <param name="sourceHFPDFDocument"></param>
            /// <param name="insertIndex"></param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            [SuppressMessage(
                "ReSharper",
                "IdentifierTypo",
                Justification = "'ReSharper' uses UK English.")]
            public static void FPDF_ImportPages(
                HFPDFDocument destinationHFPDFDocument,
                HFPDFDocument sourceHFPDFDocument,
                int insertIndex
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                // A null range string asks the engine for every page of the source document.
                if (FPDF_ImportPages(
                        destinationHFPDFDocument,
                        sourceHFPDFDocument,
                        (string)null,
                        insertIndex) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Import pages from a source document into an existing destination document,
            /// interleaving them as specified.
            /// </summary>
            /// <param name="destDoc">
            /// The destination document for the pages.
            /// </param>
            /// <param name="srcDoc">
            /// The source document for the pages.
            /// </param>
            /// <param name="pageRanges">
            /// A string of the desired pages.
            /// </param>
            /// <param name="bsDestinations">
            /// A string of the desired destinations.
            /// </param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static void FPDF_ImportPagesInterleaved(
                HFPDFDocument destDoc,
                HFPDFDocument srcDoc,
                string pageRanges,
                string bsDestinations
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDF_ImportPagesInterleavedNative(destDoc, srcDoc, pageRanges, bsDestinations)
                        != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Import pages from a source document to another.
            /// </summary>
            /// <remarks>
            /// The behaviour of this function replicates that of the equivalent function 
            /// in the PDFium library.
            /// </remarks>
            /// <param name="destinationHFPDFDocument"></param>
            /// <param name="sourceHFPDFDocument"></param>
            /// <param name="sourcePageIndices"></param>
            /// <param name="insertIndex"></param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            [SuppressMessage(
                "ReSharper",
                "IdentifierTypo",
                Justification = "'ReSharper' uses UK English.")]
            public static void FPDF_ImportPages(
                HFPDFDocument destinationHFPDFDocument,
                HFPDFDocument sourceHFPDFDocument,
                IEnumerable<int> sourcePageIndices,
                int insertIndex)
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                // The zero-based indices are joined into a comma-separated string of one-based page
                // numbers, the form the native range parameter takes. For example, { 0, 2, 5 }
                // becomes "1,3,6". An empty sequence gives an empty string, not null.
                if (FPDF_ImportPages(
                        destinationHFPDFDocument,
                        sourceHFPDFDocument,
                        String.Join(",", sourcePageIndices.Select(i => i + 1)),
                        insertIndex) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            [SuppressMessage(
                "ReSharper",
                "IdentifierTypo",
                Justification = "'ReSharper' uses UK English.")]
            public static void FPDF_CopyViewerPreferences(
                HFPDFDocument destinationHFPDFDocument,
                HFPDFDocument sourceHFPDFDocument
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDF_CopyViewerPreferencesNative(destinationHFPDFDocument, sourceHFPDFDocument)
                    != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }

            /// <summary>
            /// Callback for writing a PDFium document to a Stream.
            /// </summary>
            /// <remarks>
            /// No PDFium API can be called from within this callback.
            /// </remarks>
            /// <param name="hWriteStream">
            /// Pointer to a <see cref="FileWrite"/>.
            /// </param>
            /// <param name="pData">
            /// The bytes to be written.
            /// </param>
            /// <param name="cByteLength">
            /// The number of bytes to write.
            /// </param>
            /// <returns>
            /// Returns <c>true</c> on success, else <c>false</c>.
            /// </returns>
            private static bool WriteStreamCallback(
                IntPtr hWriteStream,
                IntPtr pData,
                uint cByteLength
                )
            {
                // The native engine passes back a pointer to the FileWrite block it was given, so
                // the block is copied into a managed instance to recover the StreamPointer key.
                // The key is looked up in StreamRegistry rather than holding the Stream itself in
                // the marshalled structure.
                var writeStream = new FileWrite();
                Marshal.PtrToStructure(hWriteStream, writeStream);
                // A missing registry entry means the key does not belong to a stream registered by
                // FPDF_SaveAsCopyEx. Returning false reports a write failure to the engine instead
                // of throwing across the native boundary.
                var stream = StreamRegistry.Get(writeStream.StreamPointer);
                if (stream == null)
                {
                    return false;
                }

                // The native buffer is copied into a managed array because Stream.Write takes only
                // managed memory. The cast to int below assumes a single block is smaller than 2
                // GB.
                var bytes = new byte[cByteLength];
                Marshal.Copy(pData, bytes, 0, (int)cByteLength);
                
                try
                {
                    // This callback must not let an exception escape, because it runs inside a
                    // native call. It also must not call back into the PDFium API.
                    stream.Write(bytes, 0, (int)cByteLength);
                }
                catch (Exception exception)
                {
                    // The exception is parked under the same StreamPointer key so
                    // FPDF_SaveAsCopyEx can rethrow it after the native save returns. Returning
                    // false makes the engine abandon the save.
                    _streamWriteExceptionByStreamPtr[writeStream.StreamPointer] = exception;
                    return false;
                }
                return true;
            }
            
            private static void FPDF_SaveAsCopyEx(
                HFPDFDocument hFPDFDocument,
                Stream outputPDFStream,
                SaveOptions saveOptions,
                int? pdfFileVersion
                )
            {
                // The registration gives a pointer-sized key that can travel through the native
                // FileWrite structure. Every Register must be paired with the Unregister in the
                // finally block, or the stream stays reachable from the registry.
                var writeStreamPointer = StreamRegistry
                    .Register(outputPDFStream);
                try
                {
                    // WriteBlock points at a delegate held in a static field. A delegate created
                    // inline here could be collected while native code still holds its function
                    // pointer.
                    var writeStream = new FileWrite()
                    {
                        Version = 1,
                        WriteBlock = Marshal.GetFunctionPointerForDelegate(
                            WriteStreamCallbackDelegate),
                        StreamPointer = writeStreamPointer
                    };
                    // PrepareForMethodCall is placed immediately before the native call, after all
                    // managed setup, so that only the native save can be reported by the failure
                    // exception built below.
                    PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                    // A null version selects plain FPDF_SaveAsCopy. Any value selects
                    // FPDF_SaveWithVersion, and the same choice picks the method name reported on
                    // failure.
                    var success = pdfFileVersion == null
                                      ? FPDF_SaveAsCopy(hFPDFDocument, writeStream, saveOptions)
                                      : FPDF_SaveWithVersion(
                                            hFPDFDocument,
                                            writeStream,
                                            saveOptions,
                                            pdfFileVersion.Value);
                    if (!success)
                    {
                        throw PDFiumMethodFailedExceptionTools.ForMethod(
                            pdfFileVersion == null
                                ? nameof (FPDF_SaveAsCopy)
                                : nameof(FPDF_SaveWithVersion));
                    }
                }
                finally
                {
                    // Unregistering happens before a stored write error is rethrown, so the
                    // registry entry is removed on success, on native failure and on stream
                    // failure alike.
                    StreamRegistry.Unregister(writeStreamPointer);
                    
                    // TryRemove both fetches and clears the stored error, so a later save that
                    // reuses the same key cannot see a stale exception.
                    if (_streamWriteExceptionByStreamPtr.TryRemove(
                            writeStreamPointer,
                            out Exception exception))
                    {
                        // An IOException from the stream is rethrown as it is; any other exception
                        // is wrapped in an IOException. Throwing from the finally block replaces a
                        // PDFiumMethodFailedException raised for the same failed save, so callers
                        // see the stream's error instead.
                        throw (exception as IOException) 
                              ?? new IOException(
                                  "Unable to write to `outputPDFStream`.", 
                                  exception);
                    }
                }
            }

            /// <summary>
            /// Save an opened document to a stream with a specified PDF version.
            /// </summary>
            /// <param name="hFPDFDocument"></param>
            /// <param name="outputPDFStream"></param>
            /// <param name="saveOptions"></param>
            /// <param name="pdfFileVersion"></param>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static void FPDF_SaveAsCopyWithVersion(
                HFPDFDocument hFPDFDocument,
                Stream outputPDFStream,
                SaveOptions saveOptions,
                PDFFileVersion pdfFileVersion)
            {
                FPDF_SaveAsCopyEx(
                    hFPDFDocument, outputPDFStream, saveOptions, ((int)pdfFileVersion));
            }
            
            /// <summary>
            /// Save an opened document to a stream.
            /// </summary>
            /// <param name="hFPDFDocument"></param>
            /// <param name="outputPDFStream"></param>
            /// <param name="saveOptions"></param>
            public static void FPDF_SaveAsCopy(
                HFPDFDocument hFPDFDocument,
                Stream outputPDFStream,
                SaveOptions saveOptions)
            {
                FPDF_SaveAsCopyEx(
                    hFPDFDocument, outputPDFStream, saveOptions, null);
            }

            /// <summary>
            /// Get a series of extended character info from a text page in a PDF document.
            /// </summary>
            /// <para>
            /// <paramref name="hFPDFTextPage"/> is a valid text page returned by FPDFText_LoadPage.
            /// </para>
            /// <para>
            /// <paramref name="startIndex"/> is the index of the first character to populate the 
            /// character info in the supplied <see cref="FPDF_EXT_CHARINFO"/> array.
            /// </para>
            /// <para>
            /// <paramref name="count"/> is the maximum number of characters to populate the 
            /// character info in the supplied <see cref="FPDF_EXT_CHARINFO"/> array.
            /// </para>
            /// <para>
            /// Returns the character info array.
            /// </para>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static FPDF_EXT_CHARINFO[] FPDFText_GetCharInfo(
                HFPDFTextPage hFPDFTextPage,
                int startIndex,
                int count
                )
            {
                // The array is sized to count before the call, and the engine fills it in place. A
                // count larger than the characters available still returns an array of that
                // length.
                var result = new FPDF_EXT_CHARINFO[count];
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (FPDFText_GetCharInfo(hFPDFTextPage, startIndex, count, result) != true)
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return result;
            }
            
            /// <summary>
            /// Get the extended font metrics of a font on a text page.
            /// </summary>
            /// <para>
            /// <paramref name="hfpdfTextPage"/> is a valid text page returned by FPDFText_LoadPage.
            /// </para>
            /// <para>
            /// <paramref name="fontId"/> is the id of the font.
            /// </para>
            /// <para>
            /// Returns the extended font metrics.
            /// </para>
            /// <exception cref="PDFiumMethodFailedException">
            /// If the call to the PDFium method is unsuccessful.
            /// </exception>
            public static FPDF_EXT_FONT_METRICS FPDFText_GetExtendedFontMetrics(
                HFPDFTextPage hfpdfTextPage,
                int fontId
                )
            {
                var result = new FPDF_EXT_FONT_METRICS();
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (!FPDFText_GetExtendedFontMetrics(hfpdfTextPage, fontId, ref result))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return result;
            }
            
            public static string FPDFText_GetFontStringProperty(
                HFPDFTextPage hFPDFTextPage, 
                int fontId, 
                int fontProperty)
            {
                // The first attempt uses a 40-character buffer. The native call returns the length
                // the property needs, which may exceed what was written.
                var buffer = new StringBuilder(40);
                var result = FPDFText_GetFontStringPropertyNative(
                    hFPDFTextPage, fontId, fontProperty, buffer, 40);

                // A result larger than the capacity means the value did not fit and the buffer
                // holds a truncated value, so the call is repeated once with a buffer sized from
                // that result.
                if (result > buffer.Capacity)
                {
                    Logger.Debug(
                        $"FPDFText_GetFontStringProperty returned {result}, which is greater " +
                        "than the string " +
                        $"buffer initial capacity. We will retry with a larger buffer.");
                    // One extra slot is allowed for the terminator. For example, a result of 57
                    // gives a buffer of 58.
                    var newBufferLength = result + 1;
                    buffer = new StringBuilder((int)newBufferLength);
                    result = FPDFText_GetFontStringPropertyNative(
                        hFPDFTextPage, fontId, fontProperty, buffer, newBufferLength);
                    Assert.That(result <= newBufferLength, "intResult <= bufferLength");
                }
                
                return buffer.ToString();
            }

            /// <summary>
            /// Retrieves the width of a single character.
            /// </summary>
            /// <param name="hFPDFTextPage"></param>
            /// <param name="charIndex"></param>
            /// <param name="character"></param>
            /// <returns></returns>
            public static uint FPDFText_GetCharWidth(
                HFPDFTextPage hFPDFTextPage, int charIndex, char character)
            {
                // The character is passed as a one-character string to match the native signature.
                return FPDFText_GetCharWidth(hFPDFTextPage, charIndex, character.ToString());
            }

            /// <summary>
            /// Get the name of the blend mode of a <see cref="HFPDFPageObject"/>.
            /// </summary>
            private static string FPDFPageObj_GetBlendModeName(
                HFPDFPageObject hFPDFPageObject)
            {
                // Sixteen bytes is only a first guess. The native call reports the size it
                // actually needs, and the loop below grows the buffer to that size.
                var buffer = new byte[16];
                var bufferLength = buffer.Length;
                var result = FPDFPageObj_GetBlendModeNative(hFPDFPageObject, bufferLength, buffer);
                // The loop repeats until a call's reported length fits the buffer it was given.
                // Each retry uses exactly the reported size.
                while (result > bufferLength)
                {
                    bufferLength = result;
                    buffer = new byte[bufferLength];
                    result = FPDFPageObj_GetBlendModeNative(hFPDFPageObject, bufferLength, buffer);
                }
                // Only the reported number of bytes is decoded, read as ASCII.
                return Encoding.ASCII.GetString(buffer, 0, result);
            }

            /// <summary>
            /// Get the blend mode of a <see cref="HFPDFPageObject"/>.
            /// </summary>
            /// <para>
            /// <paramref name="hFPDFPageObject"/> is a valid page object.
            /// </para>
            /// Returns the blend mode
            public static BlendMode FPDFPageObj_GetBlendMode(
                HFPDFPageObject hFPDFPageObject)
            {
                var blendModeString = FPDFPageObj_GetBlendModeName(hFPDFPageObject);
                // The name is matched to BlendMode without regard to case.
                if (Enum.TryParse(blendModeString, true, out BlendMode blendMode))
                {
                    return blendMode;
                }
                // We shouldn't ever see an unparseable blend mode, I don't think.
                Assert.That(false, $"Unparseable blend mode name: '{blendModeString}'.");
                // When the name does not parse, the assertion reports it, and the object is then
                // treated as having the Normal blend mode.
                return BlendMode.Normal;
            }

            /// <summary>
            /// Get the transform matrix of the object.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <returns></returns>
            public static FPDF_MATRIXF FPDFPath_GetMatrix(
                HFPDFPageObject.Path hFPDFPageObjectPath
                )
            {
                var matrix = new FPDF_MATRIXF();
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (!FPDFPath_GetMatrixNative(hFPDFPageObjectPath, matrix))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return matrix;
            }
            
            /// <summary>
            /// Get the transform matrix of the object.
            /// </summary>
            /// <param name="hFPDFPageObjectText"></param>
            /// <returns></returns>
            public static FPDF_MATRIXF FPDFText_GetMatrix(
                HFPDFPageObject.Text hFPDFPageObjectText
                )
            {
                var matrix = new FPDF_MATRIXF();
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (!FPDFText_GetMatrixNative(hFPDFPageObjectText, matrix))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return matrix;
            }

            /// <summary>
            /// Get the transform matrix of the object.
            /// </summary>
            /// <param name="hFPDFPageObjectImage"></param>
            /// <returns></returns>
            public static FPDF_MATRIXF FPDFImageObj_GetMatrix(
                HFPDFPageObject.Image hFPDFPageObjectImage
                )
            {
                var matrix = new FPDF_MATRIXF();
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (!FPDFImageObj_GetMatrixNative(hFPDFPageObjectImage, matrix))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return matrix;
            }
            
            /// <summary>
            /// Set the transform matrix of the object.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="matrix"></param>
            public static void FPDFPath_SetMatrix(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                FPDF_MATRIXF matrix
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (!FPDFPath_SetMatrixNative(hFPDFPageObjectPath, matrix))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Set the transform matrix of the object.
            /// </summary>
            /// <param name="hFPDFPageObjectText"></param>
            /// <param name="matrix"></param>
            public static void FPDFText_SetMatrix(
                HFPDFPageObject.Text hFPDFPageObjectText,
                FPDF_MATRIXF matrix
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (!FPDFText_SetMatrixNative(hFPDFPageObjectText, matrix))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }
            
            /// <summary>
            /// Set the transform matrix of the object.
            /// </summary>
            /// <param name="hFPDFPageObjectImage"></param>
            /// <param name="matrix"></param>
            public static void FPDFImageObj_SetMatrix(
                HFPDFPageObject.Image hFPDFPageObjectImage,
                FPDF_MATRIXF matrix
                )
            {
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (!FPDFImageObj_SetMatrixNative(hFPDFPageObjectImage, matrix.A, matrix.B, matrix.C, matrix.D, matrix.E, matrix.F))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
            }

            /// <summary>
            /// Get the points that make up the given path.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <returns></returns>
            private static FPDF_PATH_POINT[] FPDFPath_GetPoints(
                HFPDFPageObject.Path hFPDFPageObjectPath
                )
            {
                // The segment count sizes the buffer for the point data, so both must describe the
                // same path.
                var segmentCount = FPDFPath_GetPointCountNative(hFPDFPageObjectPath);
                if (segmentCount == 0)
                {
                    // An empty path returns a shared empty array without calling the native point
                    // reader.
                    return Array.Empty<FPDF_PATH_POINT>();
                }
                var pathPoints = new FPDF_PATH_POINT[segmentCount];
                PDFiumMethodFailedExceptionTools.PrepareForMethodCall();
                if (!FPDFPath_GetPointsNative(hFPDFPageObjectPath, pathPoints))
                {
                    throw PDFiumMethodFailedExceptionTools.ForThisMethod();
                }
                return pathPoints;
            }

            /// <summary>
            /// Convert a path in the PDFium representation to the representation found in
            /// <c>Lornetec.PDF.Common</c>.
            /// </summary>
            /// <param name="hFPDFPageObjectPath"></param>
            /// <param name="changeOfBasis">
            /// The transformation to be applied to all points on the path. Typically one 
            /// would specify the way to convert PDF user space to some desired coordinates.
            /// </param>
            /// <returns></returns>
            public static Lornetec.PDF.Common.Drawing.Path FPDFPath_GetPath(
                HFPDFPageObject.Path hFPDFPageObjectPath,
                AffineTransform changeOfBasis
                )
            {
                var fillMode = FPDFPath_GetFillModeNative(hFPDFPageObjectPath);
                FillSettings fillSettings = null;
                // FillMode.None leaves fillSettings null, which marks the path as unfilled. The
                // fill colour is read only for filled paths.
                if (fillMode != PathConstants.FillMode.NoFill)
                {
                    // The engine's Alternate mode maps to EvenOdd, and every other non-None mode
                    // maps to NonZero.
                    fillSettings = new FillSettings(
                        FPDFPageObj_GetFillColor(hFPDFPageObjectPath),
                        fillMode == PathConstants.FillMode.Alternate
                            ? FillMode.Alternate
                            : FillMode.Winding);
                }
                var stroked = FPDFPath_GetStrokeEnabledNative(hFPDFPageObjectPath);
                StrokeSettings strokeSettings = null;
                // Stroke colour, width, join and cap are read only when the path is stroked.
                // Otherwise strokeSettings stays null.
                if (stroked)
                {
                    strokeSettings = new StrokeSettings(
                        FPDFPageObj_GetStrokeColor(hFPDFPageObjectPath),
                        FPDFPath_GetLineWidthNative(hFPDFPageObjectPath),
                        cap: PathConstants.Convert(FPDFPath_GetLineCapNative(hFPDFPageObjectPath)),
                        join: PathConstants.Convert(FPDFPath_GetLineJoinNative(hFPDFPageObjectPath)));
                }
                var blendMode = FPDFPageObj_GetBlendMode(hFPDFPageObjectPath);
                var result = Lornetec.PDF.Common.Drawing.Path
                    .New(fillSettings, strokeSettings, blendMode);
                // GetSubpaths is lazy, so the native points are read when Add enumerates it, while
                // the path handle must still be valid.
                return result.Add(EnumerateSubpaths(hFPDFPageObjectPath, changeOfBasis));
            }
        }
    }
}
