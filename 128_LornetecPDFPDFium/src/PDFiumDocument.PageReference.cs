/*
 * Defines the rendering option flags and, inside the page content type, the collections that
 * expose a page's image, text, other and path objects. The image, text and other collections pass
 * count, indexing and enumeration straight through to the ManagedPage collections. Their factory
 * methods turn a PDFiumMethodFailedException into an UnknownErrorException. The path collection
 * also holds newly added paths in a pending list: Add appends to it under the write side of
 * page.aLNecW2EIZK.OEde3nGoaVc, and the indexer serves native objects first and pending ones after
 * them. Flush moves the whole pending list into the native collection in one call, keeping Count
 * fixed while it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        /// <summary>
        /// Each named value is a separate single bit, so options combine with bitwise OR, e.g.
        /// RenderAnnotations | Grayscale is 0x09.
        /// </summary>
        [Flags]
        public enum RenderingFlags
        {
            /// <summary>
            /// Zero means no option is set; Enum.HasFlag(None) returns true for every value, so
            /// test against the other members instead.
            /// </summary>
            None                           = 0,
            /// <summary>
            /// Set if annotations are to be rendered.
            /// </summary>
            RenderAnnotations              = 0x01,
            /// <summary>
            /// Set if you want to let pdfium render text in a way that makes it ideal for text anti-aliasing (ClearType). This SHOULD NOT be used with anti-aliasing flags, and should only be used with DIBitmap formatted targets.
            /// </summary>
            OptimizeTextForLCDDisplay      = 0x02,
            DisableNativeTextOutput        = 0x04,
            /// <summary>
            /// Set if you want to render in 8-bit grayscale mode.
            /// </summary>
            Grayscale                      = 0x08,
            /// <summary>
            /// Set if you want to limit image cache size.
            /// </summary>
            LimitImageCacheSize            = 0x10,
            /// <summary>
            /// Set if you want to always use halftone for image stretching.
            /// </summary>
            ForceHalftoneImageStretching   = 0x20,
            /// <summary>
            /// Set if you want to render for printing.
            /// </summary>
            OptimizeForPrinting            = 0x40,
            /// <summary>
            /// These three and TransparentBackground continue the power-of-two sequence (0x80 to
            /// 0x400), so every combination stays a distinct integer.
            /// </summary>
            DisableTextAntiAliasing        = 0x80,
            DisableImageAntiAliasing       = 0x100,
            DisablePathAntiAliasing        = 0x200,
            TransparentBackground          = 0x400
        }

        private partial class PageImpl : Page
        {
            private partial class ContentImpl : Content
            {
                /// <summary>
                /// GetPageObjects is called again on every invocation. A
                /// PDFiumMethodFailedException from it or from the collection is passed to a new
                /// UnknownErrorException, so callers see the library's common error type; other
                /// exceptions propagate unchanged.
                /// </summary>
                private ImageObjectCollection CreateImageObjects()
                {
                    try
                    {
                        return new ImageObjectCollectionImpl(page.managedPage.GetPageObjects().ImageObjects);
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }

                private TextElementCollection CreateTextElements()
                {
                    try
                    {
                        return new TextElementCollectionImpl(page.managedPage.GetPageObjects().TextElements);
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }

                /// <summary>
                /// Built on first read and kept in textElements, so later reads reuse the same
                /// wrapper. If CreateTextElements throws, nothing is stored and the next read tries
                /// again.
                /// </summary>
                public override TextElementCollection TextElements => textElements ?? (textElements = CreateTextElements());

                private OtherPageObjectsCollection CreateOtherPageObjects()
                {
                    try
                    {
                        return new OtherPageObjectsCollectionImpl(page.managedPage.GetPageObjects().OtherPageObjects);
                    }
                    catch (PDFiumMethodFailedException ex)
                    {
                        throw new UnknownErrorException(ex);
                    }
                }

                /// <summary>
                /// Same lazy caching as TextElements, using otherPageObjects.
                /// </summary>
                public override OtherPageObjectsCollection OtherPageObjects => otherPageObjects ?? (otherPageObjects = CreateOtherPageObjects());

                /// <summary>
                /// Indices from 0 up to the native count map to native path objects, and higher
                /// indices map to pending paths in insertion order. Pending paths reach the page
                /// only when Flush runs.
                /// </summary>
                private class PathObjectCollectionImpl : PathObjectCollection
                {
                    private readonly PageImpl page;

                    private readonly ManagedPage.PageObjectsCollection.PathObjectCollection _underlyingCollection;

                    public PathObjectCollectionImpl(PageImpl page, ManagedPage.PageObjectsCollection.PathObjectCollection underlyingCollection)
                    {
                        this.page = page;
                        _underlyingCollection = underlyingCollection;
                    }

                    /// <summary>
                    /// Paths added but not yet written to the native page. The list is swapped out
                    /// with Interlocked.Exchange rather than cleared, so a list taken by Flush is
                    /// not changed afterwards by this class.
                    /// </summary>
                    private List<PathAndTransform> _pendingNewPathObjects = new List<PathAndTransform>();

                    /// <summary>
                    /// When set, it overrides the computed Count. Flush sets it so Count neither
                    /// double-counts nor dips while items move from pending to native.
                    /// </summary>
                    private int? effectiveCount;

                    /// <summary>
                    /// Example: 3 native objects and 2 pending paths give 5; during a Flush of that
                    /// state Count stays 5 even after the native collection grows.
                    /// </summary>
                    public override int Count => effectiveCount ?? _underlyingCollection.Count + _pendingNewPathObjects.Count;

                    /// <summary>
                    /// Discards every pending path without adding it to the page, by swapping in an
                    /// empty list.
                    /// </summary>
                    public void InvalidateWhenFlushed()
                    {
                        Interlocked.Exchange(ref _pendingNewPathObjects, new List<PathAndTransform>());
                    }

                    public void Flush()
                    {

                        // With nothing pending, the method returns before touching effectiveCount
                        // or the native collection.
                        if (_pendingNewPathObjects.Count == 0)
                        {
                            return;
                        }

                        // The snapshot is taken before the swap, so it still counts the pending
                        // items that are about to move.
                        effectiveCount = Count;
                        try
                        {

                            // The swap is atomic, so Add calls made after this point go into the
                            // fresh list and are left for the next Flush.
                            var toAdd = Interlocked.Exchange(ref _pendingNewPathObjects, new List<PathAndTransform>());

                            // All taken paths go to the native collection in a single Add call. A
                            // native failure is passed to a new UnknownErrorException.
                            _underlyingCollection.Add(toAdd.AssertNotNull());
                        }
                        catch (PDFiumMethodFailedException ex)
                        {
                            throw new UnknownErrorException(ex);
                        }
                        finally
                        {
                            // Count is computed live again whether the native Add succeeded or
                            // threw.
                            effectiveCount = null;
                        }
                    }

                    /// <summary>
                    /// True while at least one added path is waiting for Flush.
                    /// </summary>
                    public bool IsCustomized()
                    {
                        return _pendingNewPathObjects.Count > 0;
                    }

                    public override PathObject this[int index]
                    {
                        get
                        {
                            var colLen = _underlyingCollection.Count;

                            // Native indices are served without taking the lock. Pending paths
                            // always sit after the native ones, so they never shift a native
                            // index.
                            if (index < colLen)
                            {
                                return _underlyingCollection[index];
                            }

                            //
                            // No need to grit the 2nd lock until now, because these pending
                            // path objects will be appended last, hence not affecting the index
                            //
                            // Since this path is less common, one can allow brief slowdown.
                            //

                            using (page.aLNecW2EIZK.OEde3nGoaVc.Read.Acquire())
                            {

                                // The native count is read again under the read lock, so the
                                // native/pending split is decided on a fresh value.
                                colLen = _underlyingCollection.Count;

                                if (index < colLen)
                                {
                                    return _underlyingCollection[index];
                                }

                                // Example: 4 native objects and index 6 give pending[2]. An index
                                // past the pending list makes List throw
                                // ArgumentOutOfRangeException.
                                index -= colLen;

                                var elem = _pendingNewPathObjects[index];
                                // Every call wraps a new PathObjectImpl, so two reads of one
                                // pending index return distinct objects that each compute their
                                // own bounds and transformed path.
                                return PathObjectImpl.FromPathAndTransform(elem);
                            }
                        }
                    }

                    /// <summary>
                    /// Count is checked again on every step, so paths added during enumeration are
                    /// included. An ArgumentOutOfRangeException from the indexer, raised if the
                    /// pending list shrank after the Count check, ends the enumeration instead of
                    /// propagating.
                    /// </summary>
                    public override System.Collections.Generic.IEnumerator<PathObject> GetEnumerator()
                    {
                        int index = 0;

                        while (index < Count)
                        {
                            PathObject elem;

                            try
                            {
                                elem = this[index];
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                yield break;
                            }

                            yield return elem;

                            ++index;
                        }
                    }

                    public override IEnumerable<PathObject> Add(IEnumerable<Common.Drawing.Path> paths)
                    {
                        // A null transform becomes AffineTransform.Identity in PathObjectImpl. The
                        // lazy Select is fully consumed by AddRange in the overload below.
                        return Add(paths.Select(path => new PathAndTransform(path, null)));
                    }

                    public override IEnumerable<PathObject> Add(IEnumerable<PathAndTransform> pathsAndTransforms)
                    {
                        // PreventDispose keeps the page alive, and the write lock keeps the append
                        // separate from indexer reads of the pending list.
                        using (page.PreventDispose())
                        using (page.aLNecW2EIZK.OEde3nGoaVc.Write.Acquire())
                        {

                            // Example: 2 paths already pending and 3 added give fromIndex 2 and a
                            // range of length 3, so only the new paths are returned.
                            var fromIndex = _pendingNewPathObjects.Count;

                            _pendingNewPathObjects.AddRange(pathsAndTransforms);

                            // The result is built with Select, so the wrappers are created when
                            // the caller enumerates it, not during Add.
                            return _pendingNewPathObjects.ViewRange(fromIndex, _pendingNewPathObjects.Count - fromIndex).Select(PathObjectImpl.FromPathAndTransform);
                        }
                    }

                    /// <summary>
                    /// Stores the path untransformed and applies Transform only when Path is first
                    /// read.
                    /// </summary>
                    private class PathObjectImpl : PathObject
                    {
                        private PathObjectImpl(Path path, AffineTransform transform)
                        {
                            _untransformedPath = path;
                            _transform = transform ?? AffineTransform.Identity;
                        }

                        private Rectangle _bounds;

                        /// <summary>
                        /// Computed once from the transformed Path and cached.
                        /// </summary>
                        public override Rectangle Bounds => _bounds ?? (_bounds = CalculateBounds());

                        private Rectangle CalculateBounds()
                        {
                            // A path with no subpaths gets a zero-size rectangle at the origin
                            // instead of a bounding rectangle over an empty sequence.
                            if (Path.Subpaths.Count != 0)
                            {
                                return Rectangle.BoundingRectangle(Path.Subpaths.Select(subpath => subpath.Bounds));
                            }

                            return Rectangle.FromCornerAndWidthHeight(0, 0, 0, 0);
                        }

                        private readonly Path _untransformedPath;

                        public override Path RawUntransformedPath => _untransformedPath;

                        private Path _transformPath;

                        /// <summary>
                        /// The product Transform * RawUntransformedPath is computed on first read
                        /// and cached; the stored transform is readonly, so the cache does not go
                        /// stale.
                        /// </summary>
                        public override Path Path => _transformPath ?? (_transformPath = Transform * RawUntransformedPath);

                        private readonly AffineTransform _transform;

                        public override AffineTransform Transform => _transform;

                        public static PathObjectImpl FromPathAndTransform(PathAndTransform pathAndTransform) => new PathObjectImpl(pathAndTransform.Path, pathAndTransform.Transform);
                    }
                }

                /// <summary>
                /// Pure pass-through to the native image collection; indexing and enumeration
                /// behave exactly as in the underlying collection.
                /// </summary>
                private class ImageObjectCollectionImpl : ImageObjectCollection
                {
                    private readonly ManagedPage.PageObjectsCollection.ImageObjectCollection _underlyingCollection;

                    public ImageObjectCollectionImpl(ManagedPage.PageObjectsCollection.ImageObjectCollection underlyingCollection)
                    {
                        _underlyingCollection = underlyingCollection;
                    }

                    public override int Count => _underlyingCollection.Count;
                    public override ImageObject this[int index] => _underlyingCollection[index];
                    public override IEnumerator<ImageObject> GetEnumerator() => _underlyingCollection.GetEnumerator();
                }

                private class TextElementCollectionImpl : TextElementCollection
                {
                    private readonly ManagedPage.PageObjectsCollection.TextElementCollection _underlyingCollection;

                    public TextElementCollectionImpl(ManagedPage.PageObjectsCollection.TextElementCollection textElements)
                    {
                        _underlyingCollection = textElements;
                    }

                    public override int Count => _underlyingCollection.Count;

                    public override TextElement this[int index] => _underlyingCollection[index];

                    public override IEnumerator<TextElement> GetEnumerator() => _underlyingCollection.GetEnumerator();
                }

                private class OtherPageObjectsCollectionImpl : OtherPageObjectsCollection
                {
                    private readonly ManagedPage.PageObjectsCollection.OtherPageObjectsCollection _underlyingCollection;

                    public OtherPageObjectsCollectionImpl(ManagedPage.PageObjectsCollection.OtherPageObjectsCollection underlyingCollection)
                    {
                        _underlyingCollection = underlyingCollection;
                    }

                    public override int Count => _underlyingCollection.Count;

                    public override PageObject this[int index] => _underlyingCollection[index];

                    public override IEnumerator<PageObject> GetEnumerator() => _underlyingCollection.GetEnumerator();
                }
            }
        }

    }
}
