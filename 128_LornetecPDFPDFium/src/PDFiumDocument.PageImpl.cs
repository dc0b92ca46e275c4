/*
 * Exposes the pages of a PDFium-backed document as public page objects: a page collection that
 * inserts, removes and enumerates pages, a read-only view of page sizes, and the page
 * implementation itself. PageImpl loads its native page when constructed and reads most properties
 * live through its PageManager. Rotation, media box and crop box edits are kept in local pending
 * fields until Flush writes them to the native document, and Revert drops them.
 * PageResourceManager guards those pending fields with per-resource read and write access. PDFium
 * failures are rethrown as ContentUnreadableException, IOFailureException or
 * UnknownErrorException, depending on where they occur.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Common.Utilities;
using Lornetec.PDF.PDFium.Dtos;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using DT = System.Drawing;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        private partial class PageCollectionReference : PageCollection
        {
            /// <summary>
            /// Inserts the pages of another document at the given index and wraps each returned
            /// page manager. Only failures thrown by the PageManagers.InsertAt call itself are
            /// turned into ContentUnreadableException. Select defers the wrapping, so each
            /// AddedPageInformationImpl is created only as the caller enumerates the result.
            /// </summary>
            public override IEnumerable<AddedPageInformation> InsertAt(
                int index,
                PDFiumDocument insertedDocument)
            {
                try
                {
                    return document.PageManagers.InsertAt(index, insertedDocument)
                        .Select(
                            pageInformation => (AddedPageInformation)new AddedPageInformationImpl(
                                pageInformation));
                }
                catch (PDFiumMethodFailedException ex)
                {
                    throw new ContentUnreadableException(ex);
                }
            }

            /// <summary>
            /// Delegates straight to the page managers, so any exception they throw reaches the
            /// caller unchanged.
            /// </summary>
            public override void RemoveAt(int index)
            {
                document.PageManagers.RemoveAt(index);
            }

            /// <summary>
            /// Each enumeration builds a new PageImpl for every page manager. Each one loads its
            /// native page in its constructor, so loading happens one page at a time as the caller
            /// advances, and a load failure ends the enumeration with that exception.
            /// </summary>
            public override IEnumerator<Page> GetEnumerator()
            {
                foreach (var pageManager in document.PageManagers)
                {
                    yield return new PageImpl(pageManager);
                }
            }

            /// <summary>
            /// Describes one page added by InsertAt. The page manager is kept rather than a fixed
            /// number, so AddedPageIndex is asked for on every read and follows later insertions or
            /// removals before that page.
            /// </summary>
            private class AddedPageInformationImpl : AddedPageInformation
            {
                private readonly PageManager pageManager;

                public AddedPageInformationImpl(PageManager pageManager)
                {
                    this.pageManager = pageManager;
                }

                public override int AddedPageIndex => pageManager.GetPageIndex();

                /// <summary>
                /// Builds a new PageImpl on every read. Load errors that the PageImpl constructor
                /// reports as IOFailureException or ContentUnreadableException are rewrapped as
                /// UnknownErrorException. The constructor's own UnknownErrorException passes
                /// through unchanged.
                /// </summary>
                public override Page AddedPage
                {
                    get
                    {
                        try
                        {
                            return new PageImpl(pageManager);
                        }
                        catch (IOFailureException ex)
                        {
                            throw new UnknownErrorException(ex);
                        }
                        catch (ContentUnreadableException ex)
                        {
                            throw new UnknownErrorException(ex);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Read-only, index-based view of page sizes backed directly by the document's page
        /// managers. The flag is passed to GetPageSize on every read to choose raw unrotated sizes.
        /// </summary>
        public class PageSizesCollectionReference : PageSizesCollection
        {
            private readonly PDFiumDocument pdfiumDocument;
            private readonly bool useRawUnrotatedPageSizes;

            public PageSizesCollectionReference(PDFiumDocument document, bool useRawUnrotatedPageSizes = false)
            {
                this.pdfiumDocument = document;
                this.useRawUnrotatedPageSizes = useRawUnrotatedPageSizes;
            }

            /// <summary>
            /// Read live on every call, so it changes as pages are inserted or removed.
            /// </summary>
            public override int Count => pdfiumDocument.PageManagers.Count;
            
            public override Size this[int index]
            {
                get
                {
                    try
                    {
                        return pdfiumDocument.PageManagers.GetPageSize(index, useRawUnrotatedPageSizes);
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new ContentUnreadableException(ex);
                    }
                }
            }

            /// <summary>
            /// Count is checked again on every pass. For example, with 5 pages and two removed
            /// while i is 3, Count drops to 3 and the loop stops cleanly. If the read at index i
            /// fails with ArgumentOutOfRangeException, the enumeration ends early instead of
            /// throwing.
            /// </summary>
            public override IEnumerator<Size> GetEnumerator()
            {
                for (var i = 0; i < Count; i++)
                {
                    Size size;
                    try
                    {
                        size = this[i];
                    }
                    // May occur on page removals
                    catch (ArgumentOutOfRangeException)
                    {
                        yield break;
                    }
                    
                    yield return size;
                }
            }
        }
        
        private partial class PageImpl : Page
        {
            /// <summary>
            /// Nullable because PerformDispose sets it to null. Members dereference it with ! only
            /// after ThrowIfDisposalStarted, or inside a PreventDispose scope.
            /// </summary>
            private PageManager? pageManager;
            /// <summary>
            /// Captured once in the constructor, so Document needs no disposal check and still
            /// answers after the page manager has been released.
            /// </summary>
            private readonly PDFiumDocument owningDocument;

            /// <summary>
            /// Holds the read and write access used to guard the pending rotation, media box and
            /// crop box fields against Flush and Revert.
            /// </summary>
            private readonly PageResourceManager resourceManager = new PageResourceManager();

            /// <summary>
            /// Maps load failures by PDFium error kind. FileAccessError becomes IOFailureException.
            /// Format, unsupported encryption and page read errors become
            /// ContentUnreadableException. Any other kind becomes UnknownErrorException. If loading
            /// throws, no PageImpl is returned to the caller.
            /// </summary>
            public PageImpl(PageManager pageManager)
                : base(pageManager)
            {
                this.pageManager = pageManager;
                owningDocument = this.pageManager.GetOwningDocument();

                try
                {
                    this.pageManager.EnsurePageIsLoadedFromNativeDocument();
                }
                catch (PDFiumMethodFailedException ex)
                {
                    switch (ex.PdfiumError)
                    {
                        case PdfiumErrorKind.FileAccessError:
                            throw new IOFailureException(ex);

                        case PdfiumErrorKind.PDFFormatError:
                        case PdfiumErrorKind.UnsupportedEncryptionError:
                        case PdfiumErrorKind.PageReadError:
                            throw new ContentUnreadableException(ex);

                        default:
                            throw new UnknownErrorException(ex);
                    }
                }
            }

            #region Properties
            public override PDFiumDocument Document => owningDocument;

            /// <summary>
            /// Asked of the page manager on every read rather than stored, so it follows insertions
            /// and removals of earlier pages.
            /// </summary>
            public override int PageIndex
            {
                get
                {
                    ThrowIfDisposalStarted();
                    
                    return pageManager!.GetPageIndex();
                }
            }

            /// <summary>
            /// Accounts for a pending rotation that has not been flushed yet, so callers see the
            /// size the page will have after Flush.
            /// </summary>
            public override Size PageSize
            {
                get
                {
                    ThrowIfDisposalStarted();
                    
                    try
                    {
                        // A bit clumsy logic. What it does:
                        // If we have custom rotation set (customRotation.HasValue == true)
                        // and this rotation and the rotation of page in Pdfium don't match in terms of "portrait vs landscape",
                        // then we have to SWAP width and height of the page.
                        // So portrait pages returns landscape width and height,
                        // and landscape pages return portrait width and height.
                        // So that callers always get width and height, regardless of page's actual orientation and rotation.

                        // Here we hope, for optimization's sake, that rotations that are
                        // multiples of 180 degrees, don't change anything,
                        // so we treat them as "match".
                        if (customRotation.HasValue
                            && customRotation.Value.IsAnyOf(
                                PageRotation.NoRotation,
                                PageRotation.Clockwise180Degrees
                            )
                            != pageManager!.GetRotation().IsAnyOf(
                                PageRotation.NoRotation,
                                PageRotation.Clockwise180Degrees
                            )
                        )
                        {
                            // Example: the native page reports 612 by 792 with NoRotation, and
                            // Clockwise90Degrees is pending. The two orientation tests give true
                            // and false, so 792 by 612 is returned. With Clockwise180Degrees
                            // pending instead, both tests give true and 612 by 792 is returned
                            // unchanged.
                            Size nativeSize = pageManager!.GetPageSize();
                            return new Size(nativeSize.Height, nativeSize.Width);
                        }

                        return pageManager!.GetPageSize();
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }
            }
            
            /// <summary>
            /// Uses GetInitialPageSize and ignores any pending rotation, unlike PageSize.
            /// </summary>
            public override Size RawUnrotatedPageSize 
            {
                get
                {
                    ThrowIfDisposalStarted();
                    
                    try
                    {
                        return pageManager!.GetInitialPageSize();
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }
            }
        
            /// <summary>
            /// Filled by the first successful read and never cleared here, so later reads return
            /// the same string without touching the page manager.
            /// </summary>
            private string? pageLabel;
            public override string PageLabel => pageLabel ?? (pageLabel = RetrievePageLabel());

            /// <summary>
            /// Reads the label inside a PreventDispose scope, as the other page-manager reads in
            /// this class do.
            /// </summary>
            private string RetrievePageLabel()
            {
                using (PreventDispose())
                {
                    return pageManager!.PageLabel;
                }
            }

            /// <summary>
            /// Pending rotation. Null means nothing is pending, so reads fall through to the native
            /// page.
            /// </summary>
            private PageRotation? customRotation;
            public override PageRotation PageRotation
            {
                get
                {
                    // A pending value is returned before the disposal check, so it stays readable
                    // even after disposal has started.
                    if (customRotation != null) return customRotation.Value;
                    
                    ThrowIfDisposalStarted();
                    
                    try
                    {
                        return pageManager!.GetRotation();
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }
                // Only stores the value. It reaches the native page when Flush calls
                // ApplyNewPageRotationInsteadOfFlush. The write access makes the setter wait while
                // Flush or Revert holds the model.
                set
                {
                    using (resourceManager.PageRotationResource.Write.Acquire())
                    {
                        // Do not write this rotation to the page immediately, because
                        // it may not be owned exclusively by the thread
                        customRotation = value;
                    }
                }
            }

            /// <summary>
            /// Called by Revert. Dropping the pending value makes the next read come from the
            /// native page again.
            /// </summary>
            private void SetNewPageRotationWhenFlushed()
            {
                customRotation = null;
            }

            /// <summary>
            /// Writes the pending rotation and then clears it. If SetRotation fails, the exception
            /// leaves before the clearing line, so the value stays pending for a later Flush.
            /// </summary>
            private void ApplyNewPageRotationInsteadOfFlush()
            {
                if (customRotation.HasValue)
                {
                    try
                    {
                        pageManager!.SetRotation(customRotation.Value);
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                    customRotation = null;
                }
            }

            /// <summary>
            /// Checked by Flush to decide whether the native document must be locked and written at
            /// all.
            /// </summary>
            private bool IsCustomPageRotationSet()
            {
                return customRotation.HasValue;
            }

            /// <summary>
            /// Builds the transform for a page rotation from the inverse of the matching inner
            /// rotation plus a translation. The 90 degree case shifts by the width, the 180 degree
            /// case by both width and height, and the 270 degree case by the height. NoRotation
            /// gives the identity, and any other enum value throws.
            /// </summary>
            private static AffineTransform RotationToPdfiumTransform(Size size, PageRotation pageRotation)
            {
                switch (pageRotation)
                {
                    case PageRotation.NoRotation:
                        return AffineTransform.Identity;
                    
                    case PageRotation.Clockwise90Degrees:
                        return InnerAffineTransform.Clockwise90.Inverse.AsAffineTransform(
                            offsetX: size.Width, offsetY: 0
                        );
                    
                    case PageRotation.Clockwise180Degrees:
                        return InnerAffineTransform.Clockwise180.Inverse.AsAffineTransform(
                            offsetX: size.Width, offsetY: size.Height
                        );
                    
                    case PageRotation.Clockwise270Degrees:
                        return InnerAffineTransform.Clockwise270.Inverse.AsAffineTransform(
                            offsetX: 0, offsetY: size.Height
                        );

                    default:
                        throw new ArgumentOutOfRangeException(
                            nameof(pageRotation), pageRotation, "Unknown PageRotation given."
                        );
                }
            }
            
            /// <summary>
            /// Uses PageSize and PageRotation, which both already reflect a pending rotation. For
            /// example, a 612 by 792 page with Clockwise90Degrees pending gets size 792 by 612 and
            /// offsetX 792.
            /// </summary>
            public override AffineTransform PageRotationTransform =>
                RotationToPdfiumTransform(
                    PageSize,
                    PageRotation
                );

            /// <summary>
            /// Pending media box. Null means no pending edit, which is why the setter refuses null.
            /// </summary>
            private Rectangle? mediaBox;
            public override Rectangle MediaBox
            {
                // Returns the pending rectangle under read access. Otherwise it reads the native
                // box each time, without caching it.
                get
                {
                    using (resourceManager.MediaBoxResource.Read.Acquire())
                    {
                        if (mediaBox != null) return mediaBox;
                        using (PreventDispose())
                        {
                            try
                            {
                                return pageManager!.GetMediaBox();
                            }
                            catch (PDFiumMethodFailedException ex)
                            {
                                throw new UnknownErrorException(ex);
                            }
                        }
                    }
                }
                // Null is rejected because it would be read as "no pending edit" and would be lost
                // silently.
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException(
                            nameof(value), "MediaBox cannot be set to null."
                        );
                    }

                    using (resourceManager.MediaBoxResource.Write.Acquire())
                    {
                        // Do not write the rectangle immediately, because
                        // it may not be owned exclusively by the thread
                        mediaBox = value;
                    }
                }
            }

            /// <summary>
            /// Called by Revert so that the next read asks the native page again.
            /// </summary>
            private void SetNewMediaBoxRectangleWhenFlushed()
            {
                mediaBox = null;
            }

            /// <summary>
            /// As with rotation, the pending box is cleared only after SetMediaBox succeeds. A
            /// failure keeps it pending and surfaces as UnknownErrorException.
            /// </summary>
            private void ApplyNewMediaBoxRectangleInsteadOfFlush()
            {
                if (mediaBox != null)
                {
                    try
                    {
                        pageManager!.SetMediaBox(mediaBox);
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                    mediaBox = null;
                }
            }

            /// <summary>
            /// One of the four conditions Flush checks before it takes the native document's write
            /// lock.
            /// </summary>
            private bool IsCustomMediaBoxSet()
            {
                return mediaBox != null;
            }
            
            /// <summary>
            /// Pending crop box, handled the same way as the media box: null means the native value
            /// is used.
            /// </summary>
            private Rectangle? cropBox;
            public override Rectangle CropBox
            {
                get
                {
                    using (resourceManager.CropBoxResource.Read.Acquire())
                    {
                        // The pending rectangle takes precedence. Otherwise the native crop box is
                        // read fresh and not stored.
                        if (cropBox != null) return cropBox;
                        using (PreventDispose())
                        {
                            try
                            {
                                return pageManager!.GetCropBox();
                            }
                            catch (PDFiumMethodFailedException ex)
                            {
                                throw new UnknownErrorException(ex);
                            }
                        }
                    }
                }
                // Null is refused for the same reason as for MediaBox: null is the marker for
                // "nothing pending".
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException(
                            nameof(value), "CropBox cannot be set to null."
                        );
                    }

                    using (resourceManager.CropBoxResource.Write.Acquire())
                    {
                        // Do not write the rectangle immediately, because
                        // it may not be owned exclusively by the thread
                        cropBox = value;
                    }
                }
            }

            /// <summary>
            /// Used by Revert to discard an unflushed crop box.
            /// </summary>
            private void SetNewCropBoxRectangleWhenFlushed()
            {
                cropBox = null;
            }

            /// <summary>
            /// Runs after the media box step in Flush. A failing SetCropBox leaves cropBox set.
            /// </summary>
            private void ApplyNewCropBoxRectangleInsteadOfFlush()
            {
                if (cropBox != null)
                {
                    try
                    {
                        pageManager!.SetCropBox(cropBox);
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                    cropBox = null;
                }
            }

            private bool IsCustomCropBoxSet()
            {
                return cropBox != null;
            }

            /// <summary>
            /// Cache for the page's characters. It is assigned only after a successful read, so a
            /// failure leaves it null and the next access tries again.
            /// </summary>
            private IReadOnlyList<TextCharacter> textCharacters;

            public override IReadOnlyList<TextCharacter> TextCharacters
            {
                get
                {
                    // The cache is checked before LockingHelper.Do, so reads after the first
                    // successful one skip the helper entirely.
                    return textCharacters ??
                        LockingHelper.Do(this, nameof(TextCharacters), () =>
                        {
                            using (PreventDispose())
                            {
                                try
                                {
                                    return textCharacters = pageManager!.TextCharacters;
                                }
                                catch (PDFiumMethodFailedException ex)
                                {
                                    throw new UnknownErrorException(ex);
                                }
                            }
                        });
                }
            }

            /// <summary>
            /// Not cached: each call asks the page manager again, passing the limit through
            /// unchanged.
            /// </summary>
            public override int CountNonWhitespaceCharacters(int limit)
            {
                return LockingHelper.Do(this, nameof(CountNonWhitespaceCharacters), () =>
                {
                    using (PreventDispose())
                    {
                        try
                        {
                            return pageManager!.CountNonWhitespaceCharacters(limit);
                        }
                        catch (PDFiumMethodFailedException ex)
                        {
                            throw new UnknownErrorException(ex);
                        }
                    }
                });
            }

            /// <summary>
            /// Lock object used only to create the single ContentImpl instance.
            /// </summary>
            private readonly object createContentSyncRoot = new object();
            private ContentImpl content;

            /// <summary>
            /// Double-checked creation: the check inside the lock keeps two threads racing on first
            /// access from each building a ContentImpl. Flush and Revert work on the one instance
            /// kept here.
            /// </summary>
            public override Content Content
            {
                get
                {
                    if (content == null)
                    {
                        lock (createContentSyncRoot)
                        {
                            if (content == null)
                            {
                                content = new ContentImpl(this);
                            }
                        }
                    }
                    return content;
                }
            }

            /// <summary>
            /// Resolved through the owning document's outline manager using the current PageIndex,
            /// so this read fails once the page's disposal has started.
            /// </summary>
            public override IReadOnlyList<Bookmark> Bookmarks
            {
                get => owningDocument.OutlineManager.GetBookmarksForPage(PageIndex);
            }

            /// <summary>
            /// If Content was never read, content is null and there are no page objects to
            /// invalidate.
            /// </summary>
            private void InvalidateModelPageObjectsWhenFlushed()
            {
                content?.InvalidateModelPageObjectsWhenFlushed();
            }
            
            /// <summary>
            /// Writes customized path objects through ContentImpl. It does nothing when Content was
            /// never created.
            /// </summary>
            private void FlushModelPageObjects()
            {
                content?.Flush();
            }

            private bool IsModelPageObjectsCustomized()
            {
                // False when Content was never created, because no page objects could have been
                // changed.
                return content?.IsModelPageObjectsCustomized() ?? false;
            }

            #endregion

            #region Rendering

            #region Rendering

            /// <summary>
            /// Passes 96 as both the horizontal and the vertical DPI. Callers choose only the size,
            /// flags and rotation.
            /// </summary>
            public override BitmapRenderingData GetBitmapSourceRenderingData(
                int width,
                int height,
                RenderingFlags flags = RenderingFlags.OptimizeTextForLCDDisplay,
                PageRotation rotation = PageRotation.NoRotation)
            {
                using (PreventDispose())
                {
                    try
                    {
                        const double stdDpi = 96;

                        return pageManager!.GetBitmapSourceRenderingData(
                            width, height, flags, rotation, stdDpi, stdDpi
                        );
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }
            }

            /// <summary>
            /// The parameters are handed through unchanged. Only PDFium failures are wrapped.
            /// </summary>
            public override void RenderToBitmap(BitmapRenderingParams bitmapRenderingParams)
            {
                using (PreventDispose())
                {
                    try
                    {
                        pageManager!.RenderToBitmap(bitmapRenderingParams);
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }
            }

            /// <summary>
            /// Unlike the other rendering methods, this catches every exception type, so any
            /// failure while drawing reaches the caller as UnknownErrorException.
            /// </summary>
            public override void RenderToGraphics(GraphicsRenderingParams graphicsRenderingParams)
            {
                using (PreventDispose())
                {
                    try
                    {
                        pageManager!.RenderToGraphics(graphicsRenderingParams);
                    }
                    catch (Exception ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }
            }

            #endregion

            #region Flush & Revert

            /// <summary>
            /// Takes read access to all four page resources, so setters, which need write access,
            /// wait until Flush ends. The native document's content write lock is taken only when
            /// something is pending. If one step throws, the later steps do not run and their
            /// pending values stay set.
            /// </summary>
            public override void Flush()
            {
                using (PreventDispose())
                using (resourceManager.EntireModelInuse.Acquire())
                {
                    var needToFlush = IsCustomPageRotationSet() ||
                                      IsCustomMediaBoxSet() ||
                                      IsCustomCropBoxSet() ||
                                      IsModelPageObjectsCustomized();

                    if (needToFlush)
                    {
                        using (pageManager!.GetNativeDocument().Content.Write.Acquire())
                        {
                            // The order is strictly defined
                            ApplyNewPageRotationInsteadOfFlush();
                            ApplyNewMediaBoxRectangleInsteadOfFlush();
                            ApplyNewCropBoxRectangleInsteadOfFlush();
                            FlushModelPageObjects();
                        }
                    }
                }
            }

            /// <summary>
            /// Takes write access to all four resources, so it waits for Flush and readers to
            /// finish, then discards every pending edit. Nothing is written to the native page.
            /// </summary>
            public override void Revert()
            {
                using (PreventDispose())
                using (resourceManager.EntireModelFresh.Acquire())
                {
                    SetNewPageRotationWhenFlushed();
                    SetNewMediaBoxRectangleWhenFlushed();
                    SetNewCropBoxRectangleWhenFlushed();
                    InvalidateModelPageObjectsWhenFlushed();
                }
            }

            #endregion
            
            #region Models

            /// <summary>
            /// Annotations go straight to the page manager and are not staged in pending fields, so
            /// Revert does not undo them.
            /// </summary>
            public override void AnnotateRectangle(
                Rectangle rectangle,
                DT.Color colorToFill,
                string? annotationName)
            {
                using (PreventDispose())
                {
                    pageManager!.AnnotateRectangle(rectangle, colorToFill, annotationName);
                }
            }

            /// <summary>
            /// Like AnnotateRectangle, this is applied at once through the page manager, using the
            /// given left point, width and height.
            /// </summary>
            public override void AnnotateTriangle(
                Point left,
                int width,
                int height,
                DT.Color colorToFill,
                string? annotationName)
            {
                using (PreventDispose())
                {
                    pageManager!.AnnotateTriangle(left, width, height, colorToFill, annotationName);
                }
            }

            /// <summary>
            /// Delegates straight to the page manager.
            /// </summary>
            public override void IsolateGraphicState()
            {
                pageManager!.IsolateGraphicState();
            }

            /// <summary>
            /// Asked of the page manager on every read, not cached.
            /// </summary>
            public override AffineTransform ToLornetecCoordinates =>
                pageManager!.GetToLornetecCoordinates();

            /// <summary>
            /// Counted fresh on every read inside a PreventDispose scope.
            /// </summary>
            public override int AnnotationCount
            {
                get
                {
                    using (PreventDispose())
                    {
                        return pageManager!.CountAnnotations();
                    }
                }
            }

            #endregion

            #endregion

            #region Disposal

            /// <summary>
            /// Lets the page manager discard its content, then drops the reference, so members that
            /// dereference pageManager depend on the disposal checks above.
            /// </summary>
            protected override void PerformDispose(bool fromDestructor)
            {
                pageManager?.DiscardContent();
                pageManager = null;
            }

            #endregion

            /// <summary>
            /// Registers four resources and builds two combined accesses over them: read on all
            /// four for Flush, and write on all four for Revert.
            /// </summary>
            private class PageResourceManager : ResourceManager
            {
                public readonly Resource PageRotationResource;
                public readonly Resource MediaBoxResource;
                public readonly Resource CropBoxResource;
                public readonly Resource AnnotationsResource;

                public readonly Access EntireModelInuse;
                public readonly Access EntireModelFresh;

                public PageResourceManager()
                    : base(null)
                {
                    PageRotationResource = RegisterResource();
                    MediaBoxResource = RegisterResource();
                    CropBoxResource = RegisterResource();
                    AnnotationsResource = RegisterResource();

                    // The read side of all four resources. Flush holds it so that pending values
                    // cannot be replaced by setters while they are being applied.
                    EntireModelInuse = PageRotationResource.Read
                        .And(MediaBoxResource.Read,
                            CropBoxResource.Read,
                            AnnotationsResource.Read);
                    // The write side of all four resources. Revert holds it so that clearing
                    // cannot overlap a Flush or a guarded read.
                    EntireModelFresh = PageRotationResource.Write
                        .And(MediaBoxResource.Write,
                            CropBoxResource.Write,
                            AnnotationsResource.Write);
                }
            }

            private partial class ContentImpl : Content
            {
                /// <summary>
                /// Collections are created lazily. Only the path objects take part in Flush, Revert
                /// and the customization check, so the other collections are never flushed from
                /// here.
                /// </summary>
                private readonly PageImpl page;
                private readonly object createPathObjectsSyncRoot = new object();
                private PathObjectCollectionImpl? pathObjects;
                private ImageObjectCollection? imageObjects;
                private TextElementCollection? textElements;
                private OtherPageObjectsCollection? otherPageObjects;

                public ContentImpl(PageImpl page)
                {
                    this.page = page;
                }

                /// <summary>
                /// Only path objects created earlier are invalidated. A null collection means
                /// nothing was loaded.
                /// </summary>
                public void InvalidateModelPageObjectsWhenFlushed()
                {
                    pathObjects?.InvalidateWhenFlushed();
                }

                /// <summary>
                /// Forwards Flush to the path objects if they were created. It is called while the
                /// native document's write lock is held.
                /// </summary>
                public void Flush()
                {
                    pathObjects?.Flush();
                }

                /// <summary>
                /// Reports changes only for path objects, and false if they were never created.
                /// </summary>
                public bool IsModelPageObjectsCustomized()
                {
                    return pathObjects?.IsCustomized() ?? false;
                }

                /// <summary>
                /// Double-checked creation under its own lock object. If reading the native path
                /// objects fails, the field stays null, so a later access tries again.
                /// </summary>
                public override PathObjectCollection PathObjects
                {
                    get
                    {
                        if (pathObjects == null)
                        {
                            lock (createPathObjectsSyncRoot)
                            {
                                if (pathObjects == null)
                                {
                                    try
                                    {
                                        pathObjects = new PathObjectCollectionImpl(
                                            page, page.pageManager!.GetNativePage().PathObjects
                                        );
                                    }
                                    catch (PDFiumMethodFailedException ex)
                                    {
                                        throw new UnknownErrorException(ex);
                                    }
                                }
                            }
                        }
                        return pathObjects;
                    }
                }

                /// <summary>
                /// Created on first access without a lock. A null result from CreateImageObjects
                /// would cause it to be called again on the next read.
                /// </summary>
                public override ImageObjectCollection ImageObjects =>
                    imageObjects ?? (imageObjects = CreateImageObjects());
            }
        }
    }
}
