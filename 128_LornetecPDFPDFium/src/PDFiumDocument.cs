/*
 * Wraps a native PDFium document handle behind a disposable, lockable object. Static factories
 * create or load a document from bytes, a file path or a stream while holding the process-wide
 * ThreadUnsafeLibraries write lock, and turn each PDFiumMethodFailedException error kind into one
 * of the class's own exception types. File information, metadata, page-size views, the page
 * collection and helper objects are built on first access and cached in fields. Saving first
 * commits pending edits on every loaded page while holding the global lock, the document's
 * concurrency resources and each page's write lock, then writes a copy to a stream, byte array or
 * file. Disposal releases the handle under the same global lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.PDF.PDFium
{
	public partial class PDFiumDocument : LockableDisposableBase
	{
		// static

		private static readonly ILog log = LogManager.GetLogger(typeof(PDFiumDocument));

		/// <summary>
		/// These five fields start null and are filled on first access by the lazy properties
		/// below, then reused for the rest of the document's life.
		/// </summary>
		private PDFiumDocument.PDFFileInformation fileInformation;
		private PDFiumDocument.PDFMetadata metadata;
		private PDFiumDocument.PageSizesCollection pageSizes;
		private PDFiumDocument.PageSizesCollection rawUnrotatedPageSizes;
		private PDFiumDocument.PageCollection pages;
		private PDFiumDocument.DocumentHandleContext handleContext;
		/// <summary>
		/// Native document owned by this instance; it is released only in PerformDispose, because
		/// the constructor suppresses its finalizer.
		/// </summary>
		private readonly PDFiumDocument.API.HFPDFDocument handle;
		/// <summary>
		/// Read once in the constructor and never reassigned, so later imports or inserted pages do
		/// not change it.
		/// </summary>
		private readonly int numPages;
		private readonly PDFiumDocument.ConcurrencyResourceSet concurrencyResources;
		private PDFiumDocument.PdfPagesManager pagesManager;

		#region Reference Stuff

		/// <summary>
		/// Returns the raw native pointer without adding a reference, so the value is usable only
		/// while this document is not yet disposed.
		/// </summary>
		public IntPtr GetHandle()
		{
			return handle.DangerousGetHandle();
		}

		#endregion

		#region Load and Create Stuff

		/// <summary>
		/// Allocates an empty native document; any native failure surfaces as UnknownErrorException
		/// because creation has no input to blame.
		/// </summary>
		public static PDFiumDocument Create()
		{
			try
			{
				API.HFPDFDocument hfpdfDocument;
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				{
					hfpdfDocument = API.FPDF_CreateNewDocument();
				}
				return new PDFiumDocument(hfpdfDocument);
			}
			catch (PDFiumMethodFailedException exception)
			{
				throw new UnknownErrorException(exception);
			}
		}

		/// <summary>
		/// The password may be null for unencrypted content; a wrong or missing password surfaces
		/// as InvalidPasswordException.
		/// </summary>
		public static PDFiumDocument Load(byte[] pdfContentBytes, string password = null)
		{
			try
			{
				API.HFPDFDocument hfpdfDocument;
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				{
					hfpdfDocument = API.FPDF_LoadMemDocument(pdfContentBytes, password);
				}
				return new PDFiumDocument(hfpdfDocument);
			}
			catch (PDFiumMethodFailedException exception)
			{
				// Format, encryption and page-read errors all mean the bytes cannot be
				// interpreted, so they share ContentUnreadableException; unlisted kinds fall
				// through to UnknownErrorException.
				switch (exception.PdfiumError)
				{
					case PdfiumErrorKind.PDFFormatError:
					case PdfiumErrorKind.UnsupportedEncryptionError:
					case PdfiumErrorKind.PageReadError:
						throw new ContentUnreadableException(exception);
					case PdfiumErrorKind.PasswordRequired:
						throw new InvalidPasswordException(exception);
					default:
						throw new UnknownErrorException(exception);
				}
			}
		}

		/// <summary>
		/// Unlike the byte and stream overloads, this one records the path in PdfFilePath.
		/// </summary>
		public static PDFiumDocument Load(string pdfFilePath, string password = null)
		{
			try
			{
				API.HFPDFDocument hfpdfDocument;
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				{
					hfpdfDocument = API.FPDF_LoadDocument(pdfFilePath, password);
				}
				return new PDFiumDocument(hfpdfDocument, pdfFilePath);
			}
			catch (PDFiumMethodFailedException exception)
			{
				// Same mapping as the byte overload, plus FileAccessError, which becomes
				// IOFailureException because a file is read here.
				switch (exception.PdfiumError)
				{
					case PdfiumErrorKind.FileAccessError:
						throw new IOFailureException(exception);
					case PdfiumErrorKind.PDFFormatError:
					case PdfiumErrorKind.UnsupportedEncryptionError:
					case PdfiumErrorKind.PageReadError:
						throw new ContentUnreadableException(exception);
					case PdfiumErrorKind.PasswordRequired:
						throw new InvalidPasswordException(exception);
					default:
						throw new UnknownErrorException(exception);
				}
			}
		}

		/// <summary>
		/// Round-trips the file through PDFium and saves it with the default removeProtection of
		/// true; the temporary document is disposed before the bytes are returned.
		/// </summary>
		public static byte[] LoadBytes(string pdfFilePath, string password = null)
		{
			using (PDFiumDocument pdfiumDocument = PDFiumDocument.Load(pdfFilePath, password))
				return pdfiumDocument.Save();
		}

		/// <exception cref="T:Lornetec.PDF.PDFium.PDFiumDocument.IOFailureException" />
		public static PDFiumDocument Load(Stream pdfContentStream, string password = null)
		{
			// Checked before anything else, so an unreadable stream fails with
			// ArgumentOutOfRangeException rather than a PDFium error.
			if (!pdfContentStream.CanRead)
				throw new ArgumentOutOfRangeException(nameof (pdfContentStream), pdfContentStream,
					"The Stream is unreadable.");
			try
			{
				// Note: The purpose of the next line is to throw NotSupportedException if the stream type doesn't support our operations.
				// It uses a throw-away value to prevent an "unusued value" warning
				// note: we can skip this check if we had a separate external way of knowing the stream type beforehand
				GC.KeepAlive(pdfContentStream.Length);
			}
			catch (NotSupportedException)
			{
				// The Length probe failed, which is expected only for non-seekable streams; the
				// content is then buffered in full and loaded through the byte-array overload.
				Assert.That(!pdfContentStream.CanSeek, "!pdfContentStream.CanSeek");
				byte[] filesBytes;
				try
				{
					filesBytes = pdfContentStream.ReadFully();
				}
				catch (Exception exception)
				{
					// Any failure while reading the stream, not just IOException, is reported as
					// IOFailureException.
					throw new IOFailureException(exception);
				}

				PDFiumDocument pdfiumDocument = PDFiumDocument.Load(filesBytes, password);
				// Only on this buffered path does the method dispose the caller's stream; on the
				// direct path below the stream is handed to PDFium and left open.
				pdfContentStream.Dispose();
				return pdfiumDocument;
			}

			// Reached only when Length succeeded, so PDFium can read the stream directly.
			try
			{
				API.HFPDFDocument hfpdfDocument;
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				{
					hfpdfDocument = API.FPDF_LoadStreamDocument(pdfContentStream, password);
				}
				return new PDFiumDocument(hfpdfDocument);
			}
			catch (PDFiumMethodFailedException exception)
			{
				switch (exception.PdfiumError)
				{
					case PdfiumErrorKind.FileAccessError:
						throw new IOFailureException(exception);
					case PdfiumErrorKind.PDFFormatError:
					case PdfiumErrorKind.UnsupportedEncryptionError:
					case PdfiumErrorKind.PageReadError:
						throw new ContentUnreadableException(exception);
					case PdfiumErrorKind.PasswordRequired:
						throw new InvalidPasswordException(exception);
					default:
						throw new UnknownErrorException(exception);
				}
			}
		}

		/// <summary>
		/// Builds a new empty document and appends every page of the source to it through the page
		/// collection; the source is left unchanged.
		/// </summary>
		public static PDFiumDocument Copy(PDFiumDocument documentToCopy)
		{
			PDFiumDocument createdPdfiumDocument = PDFiumDocument.Create();
			createdPdfiumDocument.Pages.Add(documentToCopy);
			return createdPdfiumDocument;
		}

		/// <summary>
		/// Pages are appended in enumeration order and may come from different source documents.
		/// </summary>
		public static PDFiumDocument Concatenate(
			IEnumerable<PDFiumDocument.Page> pagesToConcatenate)
		{
			PDFiumDocument createdPdfiumDocument = PDFiumDocument.Create();
			createdPdfiumDocument.Pages.Add(pagesToConcatenate);
			return createdPdfiumDocument;
		}

		public static PDFiumDocument Concatenate(
			params PDFiumDocument.Page[] pagesToConcatenate)
		{
			return PDFiumDocument.Concatenate((IEnumerable<PDFiumDocument.Page>) pagesToConcatenate);
		}

		/// <summary>
		/// Each document's pages are appended in turn, so the result holds all pages of the first
		/// document, then all of the second, and so on.
		/// </summary>
		public static PDFiumDocument Concatenate(
			IEnumerable<PDFiumDocument> documentsToConcatenate)
		{
			PDFiumDocument createdPdfiumDocument = PDFiumDocument.Create();
			foreach (PDFiumDocument pdfiumDocument in documentsToConcatenate)
				createdPdfiumDocument.Pages.Add(pdfiumDocument);
			return createdPdfiumDocument;
		}

		#endregion

		#region Save Stuff

		/// <summary>
		/// Delegates without a version override, so the output keeps whatever version PDFium writes
		/// by default.
		/// </summary>
		public void Save(Stream outputStream, bool removeProtection = true)
		{
			this.SaveInternal(outputStream, removeProtection: removeProtection);
		}

		/// <summary>
		/// Uses the default removeProtection of true, so the returned bytes are saved with security
		/// removed.
		/// </summary>
		public byte[] Save()
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				Save(memoryStream);
				return memoryStream.ToArray();
			}
		}

		public void Save(string filePath)
		{
			try
			{
				// Uses a 128 KiB buffer; LornetecIoException raised while opening or writing is
				// rewrapped as IOFailureException.
				using (Stream output = IoTools.OpenWrite(filePath, 131072, FileOptions.SequentialScan | FileOptions.Asynchronous))
					Save(output);
			}
			catch (LornetecIoException ex)
			{
				throw new IOFailureException(ex);
			}
		}

		#endregion

		#region File Information

		public PDFiumDocument.PDFFileInformation FileInformation
		{
			get { return fileInformation ?? (fileInformation = ReadPdfFileInformation()); }
		}

		/// <summary>
		/// A missing native version becomes a null PDFVersion instead of a default value;
		/// permissions are read in the same PreventDispose scope.
		/// </summary>
		private PDFiumDocument.PDFFileInformation ReadPdfFileInformation()
		{
			using (PreventDispose())
			{
				API.PDFFileVersion? pdfFileVersion = API.FPDF_GetFileVersion(handle);
				PDFFileInformation.PDFVersion? version = pdfFileVersion.HasValue ? new PDFFileInformation.PDFVersion?((PDFFileInformation.PDFVersion) pdfFileVersion.Value) : new PDFFileInformation.PDFVersion?();
				return new PDFFileInformation(version, API.FPDF_GetDocPermissions(handle));
			}
		}

		#endregion

		#region Metadata

		/// <summary>
		/// Returns null for null input or any string that fails to parse; parse errors are logged
		/// as warnings, never thrown.
		/// </summary>
		public static DateTime? TryParsePDFDateTime(string pdfDateTimeString)
		{
			if (pdfDateTimeString == null)
				return new DateTime?();
			try
			{
				// The optional "D:" prefix is stripped first, so both prefixed and bare forms
				// reach the same parsing paths.
				if (pdfDateTimeString.StartsWithMatchingCase("D:"))
					pdfDateTimeString = pdfDateTimeString.Substring(2);
				// A trailing Z is dropped and the rest parsed by the offset-free format at the end
				// of the method.
				if (pdfDateTimeString.EndsWithMatchingCase("Z"))
				{
					pdfDateTimeString = pdfDateTimeString.Substring(0, pdfDateTimeString.Length - 1);
				}
				else
				{
					// Handles a trailing offset of the form sign, two hour digits, quote, two
					// minute digits, quote.
					if (pdfDateTimeString.EndsWithIgnoringCase("'"))
					{
						int length = pdfDateTimeString.Length;
						// For a tail of "+05'30'" (length n), the code keeps the text before n-7,
						// the sign at n-7, the hours from n-6 and the minutes from n-3, giving
						// "+05:30" for the zzz specifier.
						pdfDateTimeString = pdfDateTimeString.Substring(0, length - 7) + pdfDateTimeString[length - 7] + pdfDateTimeString.Substring(length - 6, 2) + ":" + pdfDateTimeString.Substring(length - 3, 2);
						return new DateTime?(pdfDateTimeString.StrToDatetime("yyyyMMddHHmmsszzz"));
					}

					// A Z inside the string is swapped for "+" when no '-' is present, or removed
					// when one is, so the offset that follows gets a sign the zzz specifier
					// accepts.
					if (pdfDateTimeString.Contains('Z'))
					{
						string offsetSign = pdfDateTimeString.Contains('-') ? "" : "+";
						pdfDateTimeString = pdfDateTimeString.Replace("Z", offsetSign);
						return new DateTime?(pdfDateTimeString.StrToDatetime("yyyyMMddHHmmsszzz"));
					}
				}

				// Reached with no offset information; the remaining text must match the
				// fourteen-character pattern or the catch below returns null.
				return new DateTime?(pdfDateTimeString.StrToDatetime("yyyyMMddHHmmss"));
			}
			catch (Exception ex)
			{
				PDFiumDocument.log.Warn("We were unable to parse PDF datetime " + pdfDateTimeString, ex);
				return new DateTime?();
			}
		}

		public PDFiumDocument.PDFMetadata Metadata
		{
			get { return metadata ?? (metadata = ReadPdfMetadata()); }
		}

		/// <summary>
		/// Uses the per-document NativeLibraryLimitations lock instead of the global one; both
		/// dates go through TryParsePDFDateTime, so a malformed date yields null instead of failing
		/// the whole read.
		/// </summary>
		private PDFiumDocument.PDFMetadata ReadPdfMetadata()
		{
			using (PreventDispose())
			{
				using (ConcurrencyResources.NativeLibraryLimitations.Write.Acquire())
				{
					return new PDFMetadata(
						API.FPDF_GetMetaText(handle, API.PDFMetadataTag.Title),
						API.FPDF_GetMetaText(handle, API.PDFMetadataTag.Author),
						API.FPDF_GetMetaText(handle, API.PDFMetadataTag.Subject),
						API.FPDF_GetMetaText(handle, API.PDFMetadataTag.Keywords),
						API.FPDF_GetMetaText(handle, API.PDFMetadataTag.Creator),
						API.FPDF_GetMetaText(handle, API.PDFMetadataTag.Producer),
						TryParsePDFDateTime(API.FPDF_GetMetaText(handle, API.PDFMetadataTag.CreationDate)),
						TryParsePDFDateTime(API.FPDF_GetMetaText(handle, API.PDFMetadataTag.ModDate)));
				}
			}
		}

		#endregion

		#region Pages

		/// <summary>
		/// Both size views share one collection type; the boolean chooses whether sizes are taken
		/// before page rotation (true) or after it (false).
		/// </summary>
		public PDFiumDocument.PageSizesCollection PageSizes
		{
			get { return pageSizes ?? (pageSizes = new PageSizesCollectionReference(this, false)); }
		}

		public PDFiumDocument.PageSizesCollection RawUnrotatedPageSizes
		{
			get { return rawUnrotatedPageSizes ?? (rawUnrotatedPageSizes = new PageSizesCollectionReference(this, true)); }
		}

		public PDFiumDocument.PageCollection Pages
		{
			get { return pages ?? (pages = new PageCollectionReference(this)); }
		}

		private PDFiumDocument.DocumentHandleContext HandleContext
		{
			get { return handleContext ?? (handleContext = new DocumentHandleContext(handle, this)); }
		}

		#endregion

		#region PdfFilePath

		public string PdfFilePath { get; private set; }

		#endregion

		#region ctor & dtor

		/// <summary>
		/// Takes ownership of the handle; the page count is read here, so a handle that cannot
		/// report it fails construction.
		/// </summary>
		private PDFiumDocument(
			PDFiumDocument.API.HFPDFDocument hFPDFDocument,
			string pdfFilePath = null)
		{
			this.concurrencyResources = new PDFiumDocument.ConcurrencyResourceSet();
			this.handle = hFPDFDocument;
			// Suppressing the handle's finalizer leaves PerformDispose as the only path that frees
			// the native document.
			GC.SuppressFinalize(handle);
			this.numPages = PDFiumDocument.API.FPDF_GetPageCount(this.handle);
			this.PdfFilePath = pdfFilePath;
		}

		/// <summary>
		/// The handle is released under the global write lock so that no other native call runs at
		/// the same time.
		/// </summary>
		protected override void PerformDispose(bool disposing)
		{
			using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				this.handle.Dispose(disposing);
		}

		#endregion

		#region Utilities

		private PDFiumDocument.PdfPagesManager PagesManager
		{
			get { return pagesManager ?? (pagesManager = new PdfPagesManager(this)); }
		}

		#endregion

		#region Concurrency

		private PDFiumDocument.ConcurrencyResourceSet ConcurrencyResources
		{
			get { return concurrencyResources; }
		}

		#endregion

		#region Document-lock Methods

		/// <summary>
		/// Writes the given name as the catalog's PageLayout entry; the value is passed through
		/// without checking.
		/// </summary>
		public void SetDocumentLayout(string layoutName)
		{
			using (PreventDispose())
			{
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
					API.FPDF_SetCatalogEntry(handle, "PageLayout", layoutName);
			}
		}

		/// <summary>
		/// The current page count is read before entering the locked scope and used as the
		/// insertion index, so the imported pages are appended after the existing ones.
		/// </summary>
		public void ImportPages(PDFiumDocument oldHighlightedPdfDocument)
		{
			int count = this.Pages.Count;
			using (PreventDispose())
			{
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
					PDFiumDocument.API.FPDF_ImportPages(this.handle, oldHighlightedPdfDocument.handle, count);
			}
		}

		/// <summary>
		/// The range and destination strings are passed straight to the native import call; this
		/// method does not parse them.
		/// </summary>
		public void ImportPagesInterleaved(
			PDFiumDocument oldHighlightedPdfDocument,
			string pageRanges,
			string bsDestinations)
		{
			using (PreventDispose())
			{
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
					PDFiumDocument.API.FPDF_ImportPagesInterleaved(this.handle, oldHighlightedPdfDocument.handle, pageRanges,
						bsDestinations);
			}
		}

		#endregion

		#region Atomic Methods

		public void InsertBlankPageAtEnd(Size pageSize)
		{
			PagesManager.InsertBlankPageAtEnd(pageSize);
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Each custom flag is tested on its own and mapped to its API bit, so RenderAnnotations
		/// combined with Grayscale yields ANNOT plus GRAYSCALE, and no flags yield None.
		/// </summary>
		private static PDFiumDocument.API.RenderingFlags ToApiRenderingFlags(
			PDFiumDocument.RenderingFlags customFlags)
		{
			PDFiumDocument.API.RenderingFlags renderingFlags = PDFiumDocument.API.RenderingFlags.None;
			if ((customFlags & PDFiumDocument.RenderingFlags.RenderAnnotations) != (PDFiumDocument.RenderingFlags)
				PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.ANNOT;
			if ((customFlags & PDFiumDocument.RenderingFlags.OptimizeTextForLCDDisplay) !=
				(PDFiumDocument.RenderingFlags) PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.LCD_TEXT;
			if ((customFlags & PDFiumDocument.RenderingFlags.DisableNativeTextOutput) !=
				(PDFiumDocument.RenderingFlags) PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.NO_NATIVETEXT;
			if ((customFlags & PDFiumDocument.RenderingFlags.Grayscale) !=
				(PDFiumDocument.RenderingFlags)PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.GRAYSCALE;
			if ((customFlags & PDFiumDocument.RenderingFlags.LimitImageCacheSize) !=
				(PDFiumDocument.RenderingFlags) PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.RENDER_LIMITEDIMAGECACHE;
			if ((customFlags & PDFiumDocument.RenderingFlags.ForceHalftoneImageStretching) !=
				(PDFiumDocument.RenderingFlags)PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.RENDER_FORCEHALFTONE;
			if ((customFlags & PDFiumDocument.RenderingFlags.OptimizeForPrinting) !=
				(PDFiumDocument.RenderingFlags)PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.PRINTING;
			if ((customFlags & PDFiumDocument.RenderingFlags.DisableTextAntiAliasing) !=
				(PDFiumDocument.RenderingFlags)PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.RENDER_NO_SMOOTHTEXT;
			if ((customFlags & PDFiumDocument.RenderingFlags.DisableImageAntiAliasing) !=
				(PDFiumDocument.RenderingFlags)PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.RENDER_NO_SMOOTHIMAGE;
			if ((customFlags & PDFiumDocument.RenderingFlags.DisablePathAntiAliasing) !=
				(PDFiumDocument.RenderingFlags) PDFiumDocument.API.RenderingFlags.None)
				renderingFlags |= PDFiumDocument.API.RenderingFlags.RENDER_NO_SMOOTHPATH;
			return renderingFlags;
		}

		/// <summary>
		/// Rotation values outside the four defined cases throw ArgumentOutOfRangeException.
		/// </summary>
		private static PDFiumDocument.API.PageRotation ToApiPageRotation(PageRotation pageRotation)
		{
			switch (pageRotation)
			{
				case PageRotation.NoRotation:
					return PDFiumDocument.API.PageRotation.NoRotation;
				case PageRotation.Clockwise90Degrees:
					return PDFiumDocument.API.PageRotation.Clockwise90Degrees;
				case PageRotation.Clockwise180Degrees:
					return PDFiumDocument.API.PageRotation.Clockwise180Degrees;
				case PageRotation.Clockwise270Degrees:
					return PDFiumDocument.API.PageRotation.Clockwise270Degrees;
				default:
					throw new ArgumentOutOfRangeException(nameof(pageRotation), pageRotation, null);
			}
		}

		/// <summary>
		/// Unlike ToApiPageRotation, an unrecognised API value maps to NoRotation instead of
		/// throwing.
		/// </summary>
		private static PageRotation FromApiPageRotation(PDFiumDocument.API.PageRotation pageRotation)
		{
			switch (pageRotation)
			{
				case PDFiumDocument.API.PageRotation.NoRotation:
					return PageRotation.NoRotation;
				case PDFiumDocument.API.PageRotation.Clockwise90Degrees:
					return PageRotation.Clockwise90Degrees;
				case PDFiumDocument.API.PageRotation.Clockwise180Degrees:
					return PageRotation.Clockwise180Degrees;
				case PDFiumDocument.API.PageRotation.Clockwise270Degrees:
					return PageRotation.Clockwise270Degrees;
				default:
					return PageRotation.NoRotation;
			}
		}

		#endregion

		#region filesize know-how
		/// <exception cref="T:Lornetec.PDF.PDFium.PDFiumDocument.ContentUnreadableException" />
		/// <exception cref="T:Lornetec.PDF.PDFium.PDFiumDocument.IOFailureException" />
		private void SaveInternal(
			Stream outputStream,
			bool removeProtection = true,
			PDFiumDocument.PDFFileInformation.PDFVersion? versionOverride = null)
		{
			// Checked before any lock is taken, so an unwritable stream fails quickly with
			// ArgumentOutOfRangeException.
			if (!outputStream.CanWrite)
				throw new ArgumentOutOfRangeException(nameof(outputStream), outputStream,
					"The Stream is unwriteable.");
			using (PreventDispose())
			{
				// Combines the native-library and thread-neutral write resources so that both are
				// acquired together below.
				ResourceManager.Access access = this.ConcurrencyResources.NativeLibraryLimitations.Write.And(this.ConcurrencyResources.ThreadNeutralMethods.Write);
				// Lock order is the global library lock, then the document resources, then every
				// loaded page's write lock; other code that takes more than one of these locks
				// must follow the same order.
				using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
				{
					using (access.Acquire())
					{
						// Only pages that are currently loaded are materialized and locked; the
						// list is built once so the locked set and the committed set are the same
						// pages.
						List<PDFiumDocument.LoadedPage> list =
							this.PagesManager.GetLoadedPages().ToList();
						using (ResourceManager.Acquire(list.Select(page =>
							page.Lock.Write)))
						{
							// Edits held by loaded page objects are committed before saving;
							// without this they would be missing from the output.
							foreach (PDFiumDocument.LoadedPage loadedPage in
								list)
								loadedPage.CommitChanges();
							try
							{
								// Requesting removal of protection selects RemoveSecurity;
								// otherwise DoNotIncrementalSave is used.
								PDFiumDocument.API.SaveOptions flags =
									removeProtection ? PDFiumDocument.API.SaveOptions.RemoveSecurity : PDFiumDocument.API.SaveOptions.DoNotIncrementalSave;
								if (versionOverride.HasValue)
									PDFiumDocument.API.FPDF_SaveAsCopyWithVersion(this.handle, outputStream, flags,
										(PDFiumDocument.API.PDFFileVersion) versionOverride.Value);
								else
									PDFiumDocument.API.FPDF_SaveAsCopy(this.handle, outputStream, flags);
							}
							catch (PDFiumMethodFailedException ex)
							{
								switch (ex.PdfiumError)
								{
									case PdfiumErrorKind.FileAccessError:
										throw new PDFiumDocument.IOFailureException(ex);
									case PdfiumErrorKind.PDFFormatError:
									case PdfiumErrorKind.UnsupportedEncryptionError:
									case PdfiumErrorKind.PageReadError:
										throw new PDFiumDocument.ContentUnreadableException(ex);
									default:
										throw new PDFiumDocument.UnknownErrorException(ex);
								}
							}
							catch (IOException ex)
							{
								throw new PDFiumDocument.IOFailureException(ex);
							}
						}
					}
				}
			}
		}
		#endregion

		#region Document-resource methods

		/// <summary>
		/// Orders two documents by the numeric value of their native pointers, read as 64-bit
		/// integers; equal pointers compare as 0.
		/// </summary>
		private int CompareHandles(PDFiumDocument other)
		{
			IntPtr pointer = handle.DangerousGetHandle();
			long longValue1 = pointer.ToInt64();
			pointer = other.handle.DangerousGetHandle();
			long longValue2 = pointer.ToInt64();
			return longValue1.CompareTo(longValue2);
		}
		#endregion
	}
}
