/*
 * Implements the PDFium-backed operations of a single document page: extracting text characters,
 * counting non-whitespace characters, rendering to bitmaps or a device context, adding stamp
 * annotations and disposing the native page handle. Native calls that read or render the page
 * first take the ThreadUnsafeLibraries write lock, then a combined set of document and page
 * resource locks, and only then call into the API. Text characters, page objects and the
 * annotation count are computed on first use and cached on the page. Nested classes hold the
 * page's resource registrations and the page-object wrappers (paths, images, text elements and
 * other objects) exposed through the read-only PageObjectsCollection hierarchy.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lornetec.PDF.PDFium.Dtos;
using Lornetec.Utilities.NetStandard.Caching;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium.Content;
using Lornetec.PDF.PDFium.Utilities;
using log4net;
using Color = System.Drawing.Color;

namespace Lornetec.PDF.PDFium
{
	public partial class PDFiumDocument
	{
		private partial class ManagedPage : LockableDisposableBase
		{
			/// <summary>
			/// Passed as the annotation subtype to FPDFPage_CreateAnnot by both annotation methods.
			/// </summary>
			private const int AnnotationSubtypeStamp = 13;

			/// <summary>
			/// Bit value 4 is the Print flag of a PDF annotation's flag word, so the added
			/// annotations also appear when the page is printed.
			/// </summary>
			private const int AnnotationFlagPrint = 4;

			/// <summary>
			/// Builds the page's character list by loading a PDFium text page, reading the info for
			/// every character in one call and converting it with the page transform and rotation.
			/// The text page handle is always disposed in the finally block, even if the conversion
			/// throws.
			/// </summary>
			private ReadOnlyCollection<TextCharacter> LoadTextCharacters()
			{
				using (PreventDispose())
				{
					var page = GetHfpdfPage();

					API.HFPDFTextPage hFPDFTextPage = null;
					try
					{
						// Only the text page load runs inside the locks; the character count and
						// info are read from the returned handle after the locks are released.
						using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
						using (GetOwningDocument().GetPdfiumResources().Bl8eHkcu3B2().Write
							.And(GetOwningDocument().GetPdfiumResources().jTjeH7dhR8C().Read,
								GetInternalPageResources().Resource4.Read,
								GetInternalPageResources().Resource5.Write)
							.Acquire())
						{
							hFPDFTextPage = API.FPDFText_LoadPage(page);
						}

						// Requests characters from index 0 through FPDFText_CountChars, so the
						// whole page is read in a single call.
						var array = API.FPDFText_GetCharInfo(hFPDFTextPage, 0, API.FPDFText_CountChars(hFPDFTextPage));
						return new PdfiumCharInfoToTextCharacterConverter().TextCharactersFromCharInfo(array,
							hFPDFTextPage, GetPageTransform(), GetRotation());
					}
					finally
					{
						hFPDFTextPage?.Dispose();
					}
				}
			}

			/// <summary>
			/// Lazily loads and caches the character list using double-checked locking.
			/// </summary>
			public IReadOnlyList<TextCharacter> TextCharacters
			{
				get
				{
					// Fast path: after the first load, reads return the cached list without taking
					// the lock.
					var readOnlyCollection = _characterList.Value;
					if (readOnlyCollection != null)
					{
						return readOnlyCollection;
					}
					lock (_characterListLock)
					{
						// Checked again inside the lock so a thread that waited while another was
						// loading returns that result instead of loading a second time.
						readOnlyCollection = _characterList.Value;
						if (readOnlyCollection != null)
						{
							return readOnlyCollection;
						}
						readOnlyCollection = LoadTextCharacters();
						_characterList.Value = readOnlyCollection;
						return readOnlyCollection;
					}
				}
			}

			/// <summary>
			/// Counts non-whitespace characters but stops once the count reaches limit, so the
			/// result is never more than limit. A limit of zero or less returns 0 without touching
			/// PDFium.
			/// </summary>
			public int CountNonWhitespaceCharacters(int limit)
			{
				if (limit <= 0)
				{
					return 0;
				}

				using (PreventDispose())
				{
					var page = GetHfpdfPage();

					API.HFPDFTextPage hFPDFTextPage = null;
					try
					{
						using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
						using (GetOwningDocument().GetPdfiumResources().Bl8eHkcu3B2().Write
							.And(GetOwningDocument().GetPdfiumResources().jTjeH7dhR8C().Read,
								GetInternalPageResources().Resource4.Read,
								GetInternalPageResources().Resource5.Write)
							.Acquire())
						{
							hFPDFTextPage = API.FPDFText_LoadPage(page);
						}

						// An empty page, or a failed count that comes back as zero or less,
						// returns 0 before any text is fetched.
						var charCount = API.FPDFText_CountChars(hFPDFTextPage);
						if (charCount <= 0)
						{
							return 0;
						}

						var count = 0;
						// Batch reads to avoid load on the C API.
						const int batchSize = 1024;
						// The outer condition also stops the batching once the limit has been
						// reached. Example: with 2500 characters the batches start at 0, 1024 and
						// 2048, with lengths 1024, 1024 and 452.
						for (var i = 0; i < charCount && count < limit; i += batchSize)
						{
							// Math.Min keeps the final batch inside the page, so no read goes past
							// charCount.
							var text = API.FPDFText_GetText(hFPDFTextPage, i, Math.Min(batchSize, charCount - i));
							foreach (var t in text)
							{
								if (char.IsWhiteSpace(t))
								{
									continue;
								}

								// Detect early, and exit immediately when exceeding the limit.
								if (++count >= limit)
								{
									// This break only leaves the inner loop over the batch; the
									// count < limit check on the outer loop then ends the
									// batching.
									break;
								}
							}
						}

						return count;
					}
					finally
					{
						hFPDFTextPage?.Dispose();
					}
				}
			}

			/// <summary>
			/// Per-page resources that serve as read/write lock targets. They are registered in a
			/// fixed order under the page's public resources. Resource4 (read) and Resource5
			/// (write) are taken by the text, rendering and image-bitmap calls in this file.
			/// </summary>
			private class InternalPageResources : ResourceManager
			{
				public Resource Resource1;

				public Resource Resource2;

				public Resource Resource3;

				public Resource Resource4;

				public Resource Resource5;

				public InternalPageResources(PublicPageResources publicPageResources) : base(publicPageResources)
				{
					zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					Resource1 = RegisterResource();
					Resource2 = RegisterResource();
					Resource3 = RegisterResource();
					Resource4 = RegisterResource();
					Resource5 = RegisterResource();
				}
			}

			/// <summary>
			/// Loads the page objects on the first call and returns the same collection on later
			/// calls. The cache field is assigned without a lock.
			/// </summary>
			internal PageObjectsCollection GetPageObjects()
			{
				return _pageObjects ?? (_pageObjects = PdfiumPageObjectsCollection.Load(this));
			}

			/// <summary>
			/// Resources that are visible outside the page and parented to the page collection's
			/// resources. Content is registered only when it is first accessed and is locked for
			/// reading while the page renders.
			/// </summary>
			public class PublicPageResources : ResourceManager
			{
				private Resource content;

				public Resource Content => content ?? (content = RegisterResource());

				public PublicPageResources(PageManager.PageCollectionResources pageCollectionResources) : base(pageCollectionResources)
				{
					zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
				}
			}

			/// <summary>
			/// Renders into a new bitmap that PDFium allocates (null buffer, stride 0). It returns
			/// the buffer pointer, row count, stride and the bitmap handle, which is not disposed
			/// here; its lifetime goes with the returned data.
			/// </summary>
			public BitmapRenderingData RenderToBitmapData(int width, int height, RenderingFlags flags, PageRotation rotation = PageRotation.NoRotation, double dpiX = 96.0, double dpiY = 96.0)
			{
				using (PreventDispose())
				{
					var grayscale = (flags & RenderingFlags.Grayscale) != 0;
					var transparent = (flags & RenderingFlags.TransparentBackground) != 0;
					// The gray format has no alpha channel, so a transparent background forces
					// BGRA even when grayscale is requested.
					var useGrayFormat = grayscale && !transparent;
					var hFPDFBitmap = API.FPDFBitmap_CreateEx(width, height,
						useGrayFormat ? API.FPDFBitmapFormat.FPDFBitmap_Gray : API.FPDFBitmapFormat.FPDFBitmap_BGRA, IntPtr.Zero, 0);
					var buffer = API.FPDFBitmap_GetBuffer(hFPDFBitmap);
					var rows = height;
					var stride = API.FPDFBitmap_GetStride(hFPDFBitmap);
					RenderIntoBitmap(hFPDFBitmap, width, height, flags, rotation);
					return new BitmapRenderingData(buffer, rows, stride, hFPDFBitmap);
				}
			}

			/// <summary>
			/// Clears the bitmap, then renders the page into it under the library lock and the
			/// document and page resource locks.
			/// </summary>
			private void RenderIntoBitmap(API.HFPDFBitmap bitmap, int width, int height, RenderingFlags flags,
				PageRotation rotation)
			{
				var transparent = (flags & RenderingFlags.TransparentBackground) != 0;
				// FPDF_ARGB takes alpha first, so the fill is white that is fully transparent
				// (alpha 0) or fully opaque (alpha 255). The page is then drawn over this
				// background.
				API.FPDFBitmap_FillRect(bitmap, 0, 0, width, height,
					API.FPDF_ARGB(transparent ? (byte)0 : byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue));
				var page = GetHfpdfPage();
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				using (ResourceManager.Acquire(GetOwningDocument().GetPdfiumResources().Bl8eHkcu3B2().Write,
					fpyeXBS3gp5().Content.Read, GetInternalPageResources().Resource4.Read, GetInternalPageResources().Resource5.Write))
				{
					API.FPDF_RenderPageBitmap(bitmap, page, 0, 0, width, height, ToApiPageRotation(rotation),
						ToApiRenderingFlags(flags));
				}
			}

			/// <summary>
			/// Releases the native page handle only once: the field is cleared before disposal, so
			/// later calls find null and return.
			/// </summary>
			protected override void PerformDispose(bool disposing)
			{
				var page = _hfpdfPage;
				_hfpdfPage = null;
				if (page == null)
				{
					return;
				}

				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				{
					// Disposal with disposing true also takes write locks on two document
					// resources. Disposal with disposing false takes only the library lock.
					if (disposing)
					{
						using (GetOwningDocument().GetPdfiumResources().jTjeH7dhR8C().Write
							.And(GetOwningDocument().GetPdfiumResources().Bl8eHkcu3B2().Write)
							.Acquire())
						{
							page.Dispose(true);
						}
					} else
					{
						page.Dispose(false);
					}
				}
			}

			/// <summary>
			/// This will check the page object for the Annotations and will return how many annotations are there in the page
			/// </summary>
			/// <returns>Num of Annotations</returns>
			public int GetAnnotationCount()
			{
				// The first count is stored in _annotationCount and returned on every later call,
				// without querying PDFium again.
				return (int)(_annotationCount ?? (_annotationCount = API.FPDFPage_GetAnnotCount(GetHfpdfPage())));
			}

			/// <summary>
			/// Page object that exposes only fixed bounds.
			/// </summary>
			private class OtherPageObject : PageObject
			{
				private readonly Rectangle bounds;

				public override Rectangle Bounds => bounds;

				public OtherPageObject(Rectangle bounds)
				{
					zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					this.bounds = bounds;
				}
			}

			/// <summary>
			/// Path object that keeps the untransformed path and transform and computes the
			/// transformed path on demand.
			/// </summary>
			private class PdfiumPathObject : PathObject
			{
				private readonly Rectangle bounds;

				private readonly Path rawPath;

				private readonly AffineTransform transform;

				public override Rectangle Bounds => bounds;

				public override Path RawUntransformedPath => rawPath;

				private WeakReference<Path> cachedPath;

				public override Path Path
				{
					get
					{
						// The transformed path is held only by a weak reference, so it is
						// recomputed if the garbage collector has reclaimed it.
						if (cachedPath != null && cachedPath.TryGetTarget(out var target))
						{
							return target;
						}
						var transformed = Transform * RawUntransformedPath;
						// Reuses one WeakReference instance and retargets it, rather than
						// allocating a new one on each recomputation.
						if (cachedPath == null)
						{
							cachedPath = new WeakReference<Path>(transformed);
						} else
						{
							cachedPath.SetTarget(transformed);
						}

						return transformed;
					}
				}

				public override AffineTransform Transform => transform;

				public PdfiumPathObject(Rectangle bounds, Path rawPath, AffineTransform transform)
				{
					zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					this.bounds = bounds;
					this.rawPath = rawPath;
					this.transform = transform;
				}
			}

			/// <summary>
			/// Image object that keeps its owning page so that bitmap reads can take that page's
			/// locks.
			/// </summary>
			private class PdfiumImageObject : ImageObject
			{
				private readonly ManagedPage page;

				private readonly API.HFPDFPageObject.Image image;

				private readonly Rectangle bounds;

				private readonly AffineTransform transform;

				private readonly BlendMode blendMode;

				public override Rectangle Bounds => bounds;

				public override AffineTransform Transform => transform;

				public override BlendMode BlendMode => blendMode;

				public PdfiumImageObject(ManagedPage page, API.HFPDFPageObject.Image image,
					Rectangle bounds, AffineTransform transform, BlendMode blendMode)
				{
					zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					this.page = page;
					this.image = image;
					this.bounds = bounds;
					this.transform = transform;
					this.blendMode = blendMode;
				}

				/// <summary>
				/// Reads the image's bitmap while the page is kept from disposal, under the library
				/// lock plus Resource5 (write) and Resource4 (read).
				/// </summary>
				private API.HFPDFBitmap GetBitmap()
				{
					using (page.PreventDispose())
					{
						using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
						using (page.GetInternalPageResources().Resource5.Write
							.And(page.GetInternalPageResources().Resource4.Read)
							.Acquire())
						{
							return API.FPDFImageObj_GetBitmap(image);
						}
					}
				}
			}

			/// <summary>
			/// Text element that holds only its bounds, transform and blend mode.
			/// </summary>
			private class PdfiumTextElement : TextElement
			{
				private readonly Rectangle bounds;

				private readonly AffineTransform transform;

				private readonly BlendMode blendMode;

				public override Rectangle Bounds => bounds;

				public override AffineTransform Transform => transform;

				public override BlendMode BlendMode => blendMode;

				public PdfiumTextElement(Rectangle bounds, AffineTransform transform, BlendMode blendMode)
				{
					zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					this.bounds = bounds;
					this.transform = transform;
					this.blendMode = blendMode;
				}
			}

			/// <summary>
			/// Abstract view of a page's objects, split into four typed read-only lists. Only the
			/// path list also supports adding objects.
			/// </summary>
			internal abstract class PageObjectsCollection
			{
				public abstract PathObjectCollection PathObjects { get; }

				public abstract ImageObjectCollection ImageObjects { get; }

				public abstract TextElementCollection TextElements { get; }

				public abstract OtherPageObjectsCollection OtherPageObjects { get; }

				protected PageObjectsCollection()
				{
					zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
				}

				public abstract class PathObjectCollection : IReadOnlyList<PathObject>, IEnumerable<PathObject>, IEnumerable, IReadOnlyCollection<PathObject>
				{
					public abstract int Count { get; }

					public abstract PathObject this[int index] { get; }

					public abstract IEnumerator<PathObject> GetEnumerator();

					/// <summary>
					/// A null transform is the default; the handling of null is left to the
					/// implementation.
					/// </summary>
					public abstract PathObject Add(Path path, AffineTransform transform = null);

					public abstract IEnumerable<PathObject> Add(IEnumerable<Path> paths);

					public abstract IEnumerable<PathObject> Add(IEnumerable<PathAndTransform> pathsAndTransforms);

					IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
					
					protected PathObjectCollection()
					{
						zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					}
				}

				public abstract class ImageObjectCollection : IReadOnlyList<ImageObject>, IEnumerable<ImageObject>,
					IEnumerable, IReadOnlyCollection<ImageObject>
				{
					public abstract int Count { get; }

					public abstract ImageObject this[int index] { get; }

					public abstract IEnumerator<ImageObject> GetEnumerator();

					IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

					protected ImageObjectCollection()
					{
						zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					}
				}

				public abstract class TextElementCollection : IReadOnlyList<TextElement>, IEnumerable<TextElement>, IEnumerable, IReadOnlyCollection<TextElement>
				{
					public abstract int Count { get; }

					public abstract TextElement this[int index] { get; }

					public abstract IEnumerator<TextElement> GetEnumerator();

					IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

					protected TextElementCollection()
					{
						zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					}
				}

				public abstract class OtherPageObjectsCollection : IReadOnlyList<PageObject>, IEnumerable<PageObject>,
					IEnumerable, IReadOnlyCollection<PageObject>
				{
					public abstract int Count { get; }

					public abstract PageObject this[int index] { get; }

					public abstract IEnumerator<PageObject> GetEnumerator();

					IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

					protected OtherPageObjectsCollection()
					{
						zwnCJLDPHqinkAnYF6.oaXo9jMS3t5bkEowhR.NMOeN5iIe2W();
					}
				}
			}

			private partial class PdfiumPageObjectsCollection : PageObjectsCollection
			{
				private readonly ManagedPage page;

				private readonly List<PdfiumPathObject> pathObjects;

				private readonly List<PdfiumImageObject> imageObjects;

				private readonly List<PdfiumTextElement> textElements;

				private readonly List<OtherPageObject> otherPageObjects;

				private PathObjectCollection pathObjectCollection;

				private ImageObjectCollection imageObjectCollection;

				private TextElementCollection textElementCollection;

				private OtherPageObjectsCollection otherPageObjectsCollection;

			}

			/// <summary>
			/// A thread unsafe call to PDFium to create and append the object to the page
			/// </summary>
			/// <param name="area">The area in the document where we will create the annotation</param>
			/// <param name="color">The colors we will use to create the annotation</param>
			/// <param name="text">The Text to store in the annotation (optional)</param>
			public void AddHighlightAnnotation(Rectangle area, Color color, string text)
			{
				// The inverse page transform converts the caller's rectangle back into the
				// coordinate space that the annotation rectangle and the path coordinates use.
				Rectangle rectangle = GetInversePageTransform() * area;
				var fpdf_RECTF = new API.FPDF_RECTF();
				fpdf_RECTF.Left = rectangle.Left;
				fpdf_RECTF.Right = rectangle.Right;
				fpdf_RECTF.Top = rectangle.Top;
				fpdf_RECTF.Bottom = rectangle.Bottom;
				// Uses _hfpdfPage directly, not GetHfpdfPage, and takes no locks, so the caller
				// must handle synchronization.
				API.HFPDFAnnotation hFPDFAnnotation = API.FPDFPage_CreateAnnot(_hfpdfPage, AnnotationSubtypeStamp);
				// Contents is set only for non-empty text; null or empty text leaves the
				// annotation without contents.
				if (!text.IsNullOrEmpty())
				{
					API.FPDFAnnot_SetStringValue(hFPDFAnnotation, "Contents", text);
				}

				API.FPDFAnnot_SetFlags(hFPDFAnnotation, AnnotationFlagPrint);
				EnsureSuccess(API.FPDFAnnot_SetRect(hFPDFAnnotation, fpdf_RECTF),
					"Failure to set rectangle for annotation");
				// The filled rectangle path is built from the same converted rectangle so it
				// matches the annotation's bounds.
				var rectPath = API.FPDFPageObj_CreateNewRect(fpdf_RECTF.Left, fpdf_RECTF.Top, fpdf_RECTF.Width,
					fpdf_RECTF.Height);
				// The stroke width is zero and the fill uses the caller's color, so the rectangle
				// draws as a plain filled area.
				API.FPDFPageObj_SetStrokeWidth(rectPath, 0.0f);
				API.FPDFPageObj_SetStrokeColor(rectPath, color);
				API.FPDFPageObj_SetFillColor(rectPath, color);
				API.FPDFPath_SetDrawMode(rectPath, API.PathConstants.FillMode.Winding, true);
				// The annotation's own color is set to fixed channel values with 120 as the final
				// value, independent of the color parameter.
				EnsureSuccess(API.FPDFAnnot_SetColor(hFPDFAnnotation, 0U, byte.MaxValue, 0U, byte.MaxValue, 120U),
					"Failure to set color for annotation");
				EnsureSuccess(API.FPDFAnnot_AppendObject(hFPDFAnnotation, rectPath),
					"Failure to append the object to  annotation");
				// Finalization is suppressed for the appended path and the annotation handle; the
				// annotation is then closed explicitly with FPDFPage_CloseAnnot.
				GC.SuppressFinalize(rectPath);
				GC.SuppressFinalize(hFPDFAnnotation);
				API.FPDFPage_CloseAnnot(hFPDFAnnotation);
			}

			/// <summary>
			/// Builds a change-of-basis transform from the page rotation and the raw crop box. The
			/// same transform is used to place extracted text characters.
			/// </summary>
			public AffineTransform GetPageTransform()
			{
				return Lornetec.PDF.PDFium.Utilities.LinAlg.GetChangeOfBasisTransform(GetRotation(),
					GetRawCropBox());
			}

			private AffineTransform GetInversePageTransform()
			{
				return GetPageTransform().Inverse;
			}

			/// <summary>
			/// A thread unsafe call to PDFium to add a single unfilled triangle annotation to the page
			/// </summary>
			/// <param name="position">The position to create the annotation</param>
			/// <param name="edgeLength">The edge length of the triangle</param>
			/// <param name="lineWidth">The linewidth of the edge lines</param>
			/// <param name="color">The color of the annotation</param>
			/// <param name="text">The text to store with the annotation</param>
			public void AddTriangleAnnotation(Point position, int edgeLength, int lineWidth, Color color, string text)
			{
				// Draws an equilateral triangle pointing upward and sizes the annotation rectangle
				// to hold it and its stroke. Example: edgeLength 30 and lineWidth 2 give halfEdge
				// 15, height about 25.98 and a base 10 below the point. The rectangle then spans
				// x-17 to x+17 horizontally and baseY-1 to baseY+27.98 vertically.
				int strokeWidth = lineWidth;
				Point point = GetInversePageTransform() * position;
				API.HFPDFAnnotation hFPDFAnnotation = API.FPDFPage_CreateAnnot(_hfpdfPage, AnnotationSubtypeStamp);
				API.FPDFAnnot_SetFlags(hFPDFAnnotation, AnnotationFlagPrint);
				if (!text.IsNullOrEmpty())
				{
					API.FPDFAnnot_SetStringValue(hFPDFAnnotation, "Contents", text);
				}

				// Height of an equilateral triangle is edge times sqrt(3)/2.
				double halfEdge = edgeLength / 2.0;
				double triangleHeight = edgeLength * Math.Sqrt(3.0) / 2.0;
				var fpdf_RECTF = new API.FPDF_RECTF();
				float x = point.X;
				// The base is placed one third of the edge length below the converted position.
				float baseY = point.Y - (float)(edgeLength / 3.0);
				fpdf_RECTF.Left = (float)(x - halfEdge - strokeWidth);
				fpdf_RECTF.Bottom = (float)(baseY - strokeWidth / 2.0);
				fpdf_RECTF.Right = (float)(x + halfEdge + strokeWidth);
				fpdf_RECTF.Top = (float)(baseY + triangleHeight + strokeWidth);
				EnsureSuccess(API.FPDFAnnot_SetRect(hFPDFAnnotation, fpdf_RECTF),
					"Failure to set rectangle for annotation");
				// Path goes from the bottom-left corner to the apex, then to the bottom-right
				// corner, and is closed back to the start.
				API.HFPDFPageObject.Path path = API.FPDFPageObj_CreateNewPath((float)(x - halfEdge), baseY);
				API.FPDFPath_LineTo(path, x, (float)(baseY + triangleHeight));
				API.FPDFPath_LineTo(path, (float)(x + halfEdge), baseY);
				API.FPDFPath_Close(path);
				// The final argument to FPDFPath_SetDrawMode is true, so the path is stroked in
				// addition to being filled with the winding rule.
				API.FPDFPath_SetDrawMode(path, API.PathConstants.FillMode.Winding, true);
				API.FPDFPageObj_SetFillColor(path, color);
				API.FPDFPageObj_SetStrokeColor(path, color);
				API.FPDFPageObj_SetStrokeWidth(path, strokeWidth);
				EnsureSuccess(API.FPDFAnnot_AppendObject(hFPDFAnnotation, path),
					"Failure to append object for the annotation");
				GC.SuppressFinalize(path);
				GC.SuppressFinalize(hFPDFAnnotation);
				API.FPDFPage_CloseAnnot(hFPDFAnnotation);
			}

			/// <summary>
			/// Turns a false result from a PDFium setter into an InvalidOperationException carrying
			/// the given message.
			/// </summary>
			private static void EnsureSuccess(bool succeeded, string message)
			{
				if (!succeeded)
				{
					throw new InvalidOperationException(message);
				}
			}

			/// <summary>
			/// A thread unsafe call to PDFium that isolates the graphic state of the page contents.
			/// </summary>
			public void IsolateGraphicState()
			{
				// A nonzero result from FPDFPage_IsolateGraphicState throws, so callers can rely
				// on success whenever this returns.
				var result = API.FPDFPage_IsolateGraphicState(_hfpdfPage);
				if (result != 0)
				{
					throw new InvalidOperationException($"We've failed when running IsolateGraphicState, it " +
					                                            $"returned {result}. This should never happen.");
				}
			}

			/// <summary>
			/// A thread unsafe call, this will BitBlt the required pdf data to the given graphics.
			/// </summary>
			/// <param name="renderingParams">A struct holding all the rendering parameters.</param>
			public void RenderToGraphics(GraphicsRenderingParams renderingParams)
			{
				// Always renders without rotation, because the rendering parameters carry no
				// rotation value.
				PageRotation rotation = PageRotation.NoRotation;
				var page = GetHfpdfPage();
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				using (GetOwningDocument().GetPdfiumResources().Bl8eHkcu3B2().Write
					.And(GetInternalPageResources().Resource4.Read,
						GetInternalPageResources().Resource5.Write,
						fpyeXBS3gp5().Content.Read)
					.Acquire())
				{
					// Draws directly onto the device context in renderingParams.HDC at the given
					// pixel origin and size.
					API.FPDF_RenderPage(renderingParams.HDC, page, renderingParams.StartX, renderingParams.StartY,
						renderingParams.WidthPixels, renderingParams.HeightPixels,
						ToApiPageRotation(rotation), ToApiRenderingFlags(renderingParams.RenderingFlags));
				}
			}

			/// <summary>
			/// A thread unsafe call, this will BitBlt the required pdf data to the given bitmap.
			/// </summary>
			/// <param name="renderingParams">A struct holding all the rendering parameters.</param>
			public void RenderToBitmap(BitmapRenderingParams renderingParams)
			{
				// Wraps the caller's pixel memory (Scan0 and stride) in a PDFium bitmap. The using
				// block disposes only the wrapper handle, so the rendered pixels remain in the
				// caller's buffer.
				using (var hFPDFBitmap = API.FPDFBitmap_CreateEx(renderingParams.WidthPixels,
					       renderingParams.HeightPixels,
					       renderingParams.IsGrayscalePixelFormat ? API.FPDFBitmapFormat.FPDFBitmap_Gray : API.FPDFBitmapFormat.FPDFBitmap_BGRA,
					       renderingParams.BitmapDataScan0, renderingParams.BitmapDataStride)
				       )
				{
					RenderIntoBitmap(hFPDFBitmap, renderingParams.WidthPixels, renderingParams.HeightPixels, renderingParams.RenderingFlags, PageRotation.NoRotation);
				}
			}
		}
	}
}
