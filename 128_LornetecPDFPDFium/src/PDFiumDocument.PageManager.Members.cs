using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium.Dtos;
using Lornetec.Utilities.NetStandard.Disposable;
using Color = System.Drawing.Color;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        /// <summary>
        /// The members of a page manager that the public page (PageImpl) works through: text,
        /// rendering, annotations and the change of basis between PDF units and Lornetec
        /// coordinates (origin at the top left of the rotated page, y growing downwards).
        /// </summary>
        private partial class PageManager
        {
            /// <summary>
            /// True once disposal has begun (the page was removed or the document is closing);
            /// enumerations skip such page managers.
            /// </summary>
            public bool DisposalStarted
            {
                get
                {
                    try
                    {
                        ThrowIfDisposalStarted();
                        return false;
                    }
                    catch (ObjectDisposedException)
                    {
                        return true;
                    }
                }
            }

            /// <summary>Loads the native page now, so load failures surface to the caller.</summary>
            public void EnsurePageIsLoadedFromNativeDocument()
            {
                using (PreventDispose())
                {
                    GetHfpdfPage();
                }
            }

            /// <summary>The document-wide content lock: no page reads native content while one writes it.</summary>
            public PageManagerCollection.PageCollectionResources GetNativeDocument()
            {
                return _resources;
            }

            /// <summary>The page objects as read from the native page (read once, then kept).</summary>
            public PageObjectsCollection GetNativePage()
            {
                using (PreventDispose())
                {
                    return _pageObjects ?? (_pageObjects = new PageObjectsCollection(this));
                }
            }

            /// <summary>Drops what the public page had built on this manager (its page objects).</summary>
            public void DiscardContent()
            {
                _pageObjects = null;
            }

            /// <summary>
            /// PDF user space (origin at the bottom left of the media box, y upwards) to Lornetec
            /// coordinates of the rotated page.
            /// </summary>
            private AffineTransform GetPageTransform()
            {
                var box = API.FPDFPage_GetMediaBox(GetHfpdfPage());
                float left = 0, bottom = 0, right = 612, top = 792;
                if (box != null)
                {
                    left = Math.Min(box.Left, box.Right);
                    right = Math.Max(box.Left, box.Right);
                    bottom = Math.Min(box.Top, box.Bottom);
                    top = Math.Max(box.Top, box.Bottom);
                }
                var width = right - left;
                var height = top - bottom;
                var flip = new AffineTransform(1, 0, 0, -1, -left, top);
                switch (GetRotation())
                {
                    case PageRotation.Clockwise90Degrees:
                        return new AffineTransform(0, -1, 1, 0, height, 0) * flip;
                    case PageRotation.Clockwise180Degrees:
                        return new AffineTransform(-1, 0, 0, -1, width, height) * flip;
                    case PageRotation.Clockwise270Degrees:
                        return new AffineTransform(0, 1, -1, 0, 0, width) * flip;
                    default:
                        return flip;
                }
            }

            private AffineTransform GetInversePageTransform()
            {
                return GetPageTransform().Inverse;
            }

            public AffineTransform GetToLornetecCoordinates()
            {
                using (PreventDispose())
                {
                    return GetPageTransform();
                }
            }

            /// <summary>
            /// The characters of the page in Lornetec coordinates, cached (weakly unless a reference
            /// is registered) until the page manager goes away.
            /// </summary>
            public IReadOnlyList<TextCharacter> TextCharacters
            {
                get
                {
                    if (_characterList.TryGetValue(out var cached))
                    {
                        return cached;
                    }
                    lock (_characterListLock)
                    {
                        if (_characterList.TryGetValue(out cached))
                        {
                            return cached;
                        }
                        using (PreventDispose())
                        {
                            var page = GetHfpdfPage();
                            var changeOfBasis = GetPageTransform();
                            var rotation = GetRotation();
                            using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                            using (GetDynamicPageResources().ContentAccess.Read.Acquire())
                            using (var textPage = API.FPDFText_LoadPage(page))
                            {
                                var charInfos = API.FPDFText_GetCharInfo(textPage, 0, API.FPDFText_CountChars(textPage));
                                cached = new PdfiumCharInfoToTextCharacterConverter()
                                    .TextCharactersFromCharInfo(charInfos, textPage, changeOfBasis, rotation);
                            }
                            _characterList.Set(cached);
                            return cached;
                        }
                    }
                }
            }

            /// <summary>Counts non-whitespace characters, stopping once <paramref name="limit"/> is reached.</summary>
            public int CountNonWhitespaceCharacters(int limit)
            {
                var count = 0;
                foreach (var character in TextCharacters)
                {
                    if (count >= limit)
                    {
                        break;
                    }
                    if (!char.IsWhiteSpace(character.Character))
                    {
                        count++;
                    }
                }
                return count;
            }

            /// <summary>
            /// Renders the page into a new native bitmap (gray when grayscale is asked for without a
            /// transparent background, BGRA otherwise); the returned data owns the bitmap.
            /// </summary>
            public BitmapRenderingData GetBitmapSourceRenderingData(int width, int height, RenderingFlags flags,
                PageRotation rotation, double dpiX, double dpiY)
            {
                using (PreventDispose())
                {
                    var grayscale = (flags & RenderingFlags.Grayscale) != 0;
                    var transparent = (flags & RenderingFlags.TransparentBackground) != 0;
                    var bitmap = API.FPDFBitmap_CreateEx(width, height,
                        grayscale && !transparent ? API.FPDFBitmapFormat.FPDFBitmap_Gray : API.FPDFBitmapFormat.FPDFBitmap_BGRA,
                        IntPtr.Zero, 0);
                    RenderInto(bitmap, width, height, flags, rotation);
                    return new BitmapRenderingData(API.FPDFBitmap_GetBuffer(bitmap), height, API.FPDFBitmap_GetStride(bitmap), bitmap);
                }
            }

            /// <summary>Renders the page into the caller's pixel buffer.</summary>
            public void RenderToBitmap(BitmapRenderingParams renderingParams)
            {
                using (PreventDispose())
                using (var bitmap = API.FPDFBitmap_CreateEx(renderingParams.WidthPixels, renderingParams.HeightPixels,
                           renderingParams.IsGrayscalePixelFormat ? API.FPDFBitmapFormat.FPDFBitmap_Gray : API.FPDFBitmapFormat.FPDFBitmap_BGRA,
                           renderingParams.BitmapDataScan0, renderingParams.BitmapDataStride))
                {
                    RenderInto(bitmap, renderingParams.WidthPixels, renderingParams.HeightPixels, renderingParams.RenderingFlags,
                        PageRotation.NoRotation);
                }
            }

            /// <summary>Renders the page onto a device context (Windows).</summary>
            public void RenderToGraphics(GraphicsRenderingParams renderingParams)
            {
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    using (GetDynamicPageResources().ContentAccess.Read.Acquire())
                    {
                        API.FPDF_RenderPage(renderingParams.HDC, page, renderingParams.StartX, renderingParams.StartY,
                            renderingParams.WidthPixels, renderingParams.HeightPixels, API.PageRotation.NoRotation,
                            ToApiRenderingFlags(renderingParams.RenderingFlags));
                    }
                }
            }

            /// <summary>
            /// Fills the bitmap white (transparent white with a transparent background) and renders
            /// the page over it.
            /// </summary>
            private void RenderInto(API.HFPDFBitmap bitmap, int width, int height, RenderingFlags flags, PageRotation rotation)
            {
                var transparent = (flags & RenderingFlags.TransparentBackground) != 0;
                var page = GetHfpdfPage();
                using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                using (GetDynamicPageResources().ContentAccess.Read.Acquire())
                {
                    API.FPDFBitmap_FillRect(bitmap, 0, 0, width, height,
                        API.FPDF_ARGB(transparent ? (byte)0 : byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue));
                    API.FPDF_RenderPageBitmap(bitmap, page, 0, 0, width, height, ToApiPageRotation(rotation), ToApiRenderingFlags(flags));
                }
            }

            public int CountAnnotations()
            {
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    using (GetDynamicPageResources().ContentAccess.Read.Acquire())
                    {
                        return API.FPDFPage_GetAnnotCount(page);
                    }
                }
            }

            /// <summary>Adds a square annotation over <paramref name="rectangle"/> (Lornetec coordinates), filled with the colour.</summary>
            public void AnnotateRectangle(Rectangle rectangle, Color colorToFill, string annotationName)
            {
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    var toPdf = GetInversePageTransform();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    using (GetDynamicPageResources().ContentAccess.Write.Acquire())
                    using (var annotation = API.FPDFPage_CreateAnnot(page, (int)API.AnnotationType.FPDF_ANNOT_SQUARE))
                    {
                        SetAnnotationBasics(annotation, API.FPDF_RECTF.FromRectangle(rectangle, toPdf), colorToFill, annotationName);
                    }
                }
            }

            /// <summary>
            /// Adds an annotation holding a filled triangle: its base starts at <paramref name="left"/>
            /// and is <paramref name="width"/> wide, its apex <paramref name="height"/> above the base
            /// (Lornetec coordinates).
            /// </summary>
            public void AnnotateTriangle(Point left, int width, int height, Color colorToFill, string annotationName)
            {
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    var toPdf = GetInversePageTransform();
                    var baseLeft = toPdf * left;
                    var baseRight = toPdf * new Point(left.X + width, left.Y);
                    var apex = toPdf * new Point(left.X + width / 2f, left.Y - height);
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    using (GetDynamicPageResources().ContentAccess.Write.Acquire())
                    using (var annotation = API.FPDFPage_CreateAnnot(page, (int)API.AnnotationType.FPDF_ANNOT_SQUARE))
                    {
                        var bounds = Rectangle.FromEdges(left.X, left.X + width, left.Y - height, left.Y);
                        SetAnnotationBasics(annotation, API.FPDF_RECTF.FromRectangle(bounds, toPdf), colorToFill, annotationName);

                        var triangle = API.FPDFPageObj_CreateNewPath(baseLeft.X, baseLeft.Y);
                        API.FPDFPath_LineTo(triangle, baseRight.X, baseRight.Y);
                        API.FPDFPath_LineTo(triangle, apex.X, apex.Y);
                        API.FPDFPath_Close(triangle);
                        API.FPDFPageObj_SetFillColor(triangle, colorToFill);
                        API.FPDFPath_SetDrawMode(triangle, API.PathConstants.FillMode.Winding, false);
                        API.FPDFAnnot_AppendObject(annotation, triangle);
                    }
                }
            }

            private static void SetAnnotationBasics(API.HFPDFAnnotation annotation, API.FPDF_RECTF rect, Color color, string annotationName)
            {
                API.FPDFAnnot_SetRect(annotation, rect);
                // Colour type 0 is the annotation's own colour, 1 its interior colour.
                API.FPDFAnnot_SetColor(annotation, 0, color.R, color.G, color.B, color.A);
                API.FPDFAnnot_SetColor(annotation, 1, color.R, color.G, color.B, color.A);
                if (annotationName != null)
                {
                    API.FPDFAnnot_SetStringValue(annotation, "NM", annotationName);
                    API.FPDFAnnot_SetStringValue(annotation, "Contents", annotationName);
                }
            }

            /// <summary>
            /// Wraps the page content in its own graphic state (q ... Q), so content added later is
            /// not affected by state the original content leaves behind.
            /// </summary>
            public void IsolateGraphicState()
            {
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    using (GetDynamicPageResources().ContentAccess.Write.Acquire())
                    {
                        var result = API.FPDFPage_IsolateGraphicState(page);
                        if (result == 0)
                        {
                            throw new InvalidOperationException("PDFium failed to isolate the graphic state of the page.");
                        }
                        MarkContentToBeGenerated();
                    }
                }
            }
        }
    }
}
