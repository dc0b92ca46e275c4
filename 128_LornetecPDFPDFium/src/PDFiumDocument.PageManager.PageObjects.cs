/*
 * Reads a native PDFium page's objects under locks and sorts each one into a path, image, text or
 * other list. Bounds and matrices are converted into Lornetec coordinates through the page's
 * change of basis. PageImpl's content wraps the image, text and other lists in thin read-only
 * collections. Its path collection layers paths added since the last flush over the native list.
 * Flush hands those pending paths to PageManager.InsertPaths, which maps them back with the
 * inverse page transform, and then appends the same objects to the native page's path list. Both
 * native read and native write take the library write lock first and the page-objects lock second.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium.Dtos;
using Lornetec.Utilities.NetStandard.Disposable;
using Path = Lornetec.PDF.Common.Drawing.Path;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        private partial class PageManager
        {
            /// <summary>
            /// The objects of the native page, read once in page order and sorted by kind, with
            /// geometry in Lornetec coordinates.
            /// </summary>
            public class PageObjectsCollection
            {
                /// <summary>
                /// Each native object lands in exactly one of these four lists, chosen by its
                /// handle type; only pathObjects can grow after construction, through
                /// AppendWritten.
                /// </summary>
                private readonly List<Content.PathObject> pathObjects = new List<Content.PathObject>();
                private readonly List<Content.ImageObject> imageObjects = new List<Content.ImageObject>();
                private readonly List<Content.TextElement> textElements = new List<Content.TextElement>();
                private readonly List<Content.PageObject> otherObjects = new List<Content.PageObject>();

                public PageObjectsCollection(PageManager pageManager)
                {
                    // The page handle and the change of basis are fetched once, before the locks
                    // are taken, and reused for every object in the loop.
                    var page = pageManager.GetHfpdfPage();
                    var changeOfBasis = pageManager.GetPageTransform();
                    // Same lock order as InsertPaths, but with read rather than write access to
                    // this page's objects.
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    using (pageManager.GetDynamicPageResources().PageObjectsAccess.Read.Acquire())
                    {
                        // The count is read once and indices run from 0 to count-1, so each list
                        // keeps native page order within its kind; a page with no objects leaves
                        // all four lists empty.
                        var count = API.FPDFPage_CountObjects(page);
                        for (var index = 0; index < count; index++)
                        {
                            var pageObject = API.FPDFPage_GetObject(page, index);
                            // Bounds are computed before the switch, so every kind, including the
                            // default one, carries a rectangle in Lornetec coordinates.
                            var bounds = API.FPDFPageObj_GetBounds(pageObject).AsRectangle(changeOfBasis);
                            // The handle's runtime subtype picks the case; any handle that is not
                            // a path, image or text falls to the default case.
                            switch (pageObject)
                            {
                                case API.HFPDFPageObject.Path path:
                                    // The raw path and its matrix are converted separately;
                                    // NativePathObject multiplies them to get the drawn path.
                                    var rawPath = API.FPDFPath_GetPath(path, changeOfBasis);
                                    var pathTransform = API.FPDFPath_GetMatrix(path).AsAffineTransform(changeOfBasis);
                                    pathObjects.Add(new NativePathObject(bounds, rawPath, pathTransform));
                                    break;
                                case API.HFPDFPageObject.Image image:
                                    // The native image handle is kept so pixels can be fetched
                                    // later by GetContentAsBitmap; transform and blend mode are
                                    // read now.
                                    imageObjects.Add(new NativeImageObject(bounds, image,
                                        API.FPDFImageObj_GetMatrix(image).AsAffineTransform(changeOfBasis),
                                        API.FPDFPageObj_GetBlendMode(image)));
                                    break;
                                case API.HFPDFPageObject.Text text:
                                    // Only bounds, transform and blend mode are read for text; no
                                    // characters are taken from the object.
                                    textElements.Add(new NativeTextElement(bounds,
                                        API.FPDFText_GetMatrix(text).AsAffineTransform(changeOfBasis),
                                        API.FPDFPageObj_GetBlendMode(text)));
                                    break;
                                default:
                                    // Objects of other kinds keep nothing but their bounds.
                                    otherObjects.Add(new NativeOtherObject(bounds));
                                    break;
                            }
                        }
                    }
                }

                /// <summary>
                /// These expose the live lists rather than copies, so a later AppendWritten is
                /// visible through PathObjects.
                /// </summary>
                public IReadOnlyList<Content.PathObject> PathObjects => pathObjects;
                public IReadOnlyList<Content.ImageObject> ImageObjects => imageObjects;
                public IReadOnlyList<Content.TextElement> TextElements => textElements;
                public IReadOnlyList<Content.PageObject> OtherObjects => otherObjects;

                /// <summary>A path written to the page by a flush, kept in the list without re-reading the page.</summary>
                public void AppendWritten(Content.PathObject pathObject)
                {
                    // Nothing is written to the page here; the caller is expected to have inserted
                    // the path already, as Flush does after InsertPaths.
                    pathObjects.Add(pathObject);
                }
            }

            /// <summary>Writes paths (Lornetec coordinates) into the native page.</summary>
            public void InsertPaths(IEnumerable<Content.PathAndTransform> paths)
            {
                using (PreventDispose())
                {
                    var page = GetHfpdfPage();
                    // Inverse of the transform the constructor uses; it maps Lornetec coordinates
                    // back into the page's native space.
                    var toPdf = GetInversePageTransform();
                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    using (GetDynamicPageResources().PageObjectsAccess.Write.Acquire())
                    {
                        // The paths sequence is enumerated inside both locks, so a lazy sequence
                        // is evaluated while the page is locked for writing.
                        foreach (var path in paths)
                        {
                            // The native insert takes untransformed paths only, so the transform is applied first.
                            var placed = path.Transform == null || path.Transform == AffineTransform.Identity
                                ? path.Path
                                : path.Transform * path.Path;
                            API.FPDFPage_InsertPath(page, placed, AffineTransform.Identity, toPdf);
                        }
                        // Called once, after the loop and still under both locks, even when no
                        // path was supplied.
                        MarkContentToBeGenerated();
                    }
                }
            }
        }

        /// <summary>
        /// Built by the page reader; Path is computed once here, e.g. a raw square from (0,0) to
        /// (1,1) with a scale-by-2 transform gives (0,0) to (2,2).
        /// </summary>
        private class NativePathObject : Content.PathObject
        {
            public NativePathObject(Rectangle bounds, Path rawUntransformedPath, AffineTransform transform)
            {
                Bounds = bounds;
                RawUntransformedPath = rawUntransformedPath;
                Transform = transform;
                Path = transform * rawUntransformedPath;
            }

            public override Rectangle Bounds { get; }
            public override Path RawUntransformedPath { get; }
            public override Path Path { get; }
            public override AffineTransform Transform { get; }
        }

        /// <summary>
        /// Holds the native image handle so its bitmap can be fetched on demand.
        /// </summary>
        private class NativeImageObject : Content.ImageObject
        {
            private readonly API.HFPDFPageObject.Image image;

            public NativeImageObject(Rectangle bounds, API.HFPDFPageObject.Image image, AffineTransform transform, BlendMode blendMode)
            {
                Bounds = bounds;
                this.image = image;
                Transform = transform;
                BlendMode = blendMode;
            }

            public override Rectangle Bounds { get; }
            public override AffineTransform Transform { get; }
            public override BlendMode BlendMode { get; }

            /// <summary>The image's own pixels (not its rendering on the page); null when PDFium has none.</summary>
            public override BitmapRenderingData GetContentAsBitmap()
            {
                API.HFPDFBitmap bitmap;
                // The native bitmap fetch runs under the library write lock.
                using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                {
                    bitmap = API.FPDFImageObj_GetBitmap(image);
                }
                // A null bitmap gives null to the caller instead of empty data.
                if (bitmap == null)
                {
                    return null;
                }
                // The bitmap handle is passed along with its buffer, height and stride.
                return new BitmapRenderingData(API.FPDFBitmap_GetBuffer(bitmap), API.FPDFBitmap_GetHeight(bitmap),
                    API.FPDFBitmap_GetStride(bitmap), bitmap);
            }
        }

        /// <summary>
        /// A text object described only by placement and blending.
        /// </summary>
        private class NativeTextElement : Content.TextElement
        {
            public NativeTextElement(Rectangle bounds, AffineTransform transform, BlendMode blendMode)
            {
                Bounds = bounds;
                Transform = transform;
                BlendMode = blendMode;
            }

            public override Rectangle Bounds { get; }
            public override AffineTransform Transform { get; }
            public override BlendMode BlendMode { get; }
        }

        /// <summary>
        /// Stands for any native object that is not a path, image or text.
        /// </summary>
        private class NativeOtherObject : Content.PageObject
        {
            public NativeOtherObject(Rectangle bounds)
            {
                Bounds = bounds;
            }

            public override Rectangle Bounds { get; }
        }

        private partial class PageImpl
        {
            private partial class ContentImpl
            {
                /// <summary>
                /// Created on first access and cached in the field; the wrapper holds the native
                /// page's list itself, not a copy.
                /// </summary>
                public override TextElementCollection TextElements =>
                    textElements ?? (textElements = new ListTextElementCollection(page.pageManager!.GetNativePage().TextElements));

                /// <summary>
                /// Same lazy, cached wrapping as TextElements, over the objects of other kinds.
                /// </summary>
                public override OtherPageObjectsCollection OtherPageObjects =>
                    otherPageObjects ?? (otherPageObjects = new ListOtherPageObjectsCollection(page.pageManager!.GetNativePage().OtherObjects));

                /// <summary>
                /// Each call builds a new wrapper over the native image list; whether it is cached
                /// is left to the caller.
                /// </summary>
                private ImageObjectCollection CreateImageObjects()
                {
                    return new ListImageObjectCollection(page.pageManager!.GetNativePage().ImageObjects);
                }
            }

            /// <summary>
            /// The page's path objects plus paths added since the last flush; added paths reach the
            /// native page on <see cref="Flush"/> and are dropped by <see cref="InvalidateWhenFlushed"/>.
            /// </summary>
            private class PathObjectCollectionImpl : Content.PathObjectCollection
            {
                private readonly PageImpl page;
                /// <summary>
                /// The native page's path list; it is read under sync together with pending.
                /// </summary>
                private readonly IReadOnlyList<Content.PathObject> nativePathObjects;
                private readonly List<PendingPathObject> pending = new List<PendingPathObject>();
                /// <summary>
                /// Guards pending, and makes Flush and Add exclude each other.
                /// </summary>
                private readonly object sync = new object();

                public PathObjectCollectionImpl(PageImpl page, IReadOnlyList<Content.PathObject> nativePathObjects)
                {
                    this.page = page;
                    this.nativePathObjects = nativePathObjects;
                }

                /// <summary>
                /// Copies native paths followed by pending ones into a new list under the lock;
                /// with 3 native and 2 pending paths, indices 3 and 4 are the pending ones.
                /// </summary>
                private List<Content.PathObject> Snapshot()
                {
                    lock (sync)
                    {
                        return nativePathObjects.Concat(pending).ToList();
                    }
                }

                public override int Count
                {
                    get
                    {
                        lock (sync)
                        {
                            // Adds both counts without building a snapshot.
                            return nativePathObjects.Count + pending.Count;
                        }
                    }
                }

                /// <summary>
                /// Every index lookup builds a whole snapshot; an index out of range throws from
                /// the List indexer.
                /// </summary>
                public override Content.PathObject this[int index] => Snapshot()[index];

                /// <summary>
                /// Enumerates a copy, so adds or flushes during enumeration do not affect it.
                /// </summary>
                public override IEnumerator<Content.PathObject> GetEnumerator() => Snapshot().GetEnumerator();

                public override IEnumerable<Content.PathObject> Add(IEnumerable<Path> paths)
                {
                    // Plain paths are given the identity transform.
                    return Add(paths.Select(path => new Content.PathAndTransform(path, AffineTransform.Identity)));
                }

                public override IEnumerable<Content.PathObject> Add(IEnumerable<Content.PathAndTransform> pathsAndTransforms)
                {
                    // ToList enumerates the input once, so the objects returned are the same
                    // instances stored in pending.
                    var added = pathsAndTransforms.Select(pathAndTransform => new PendingPathObject(pathAndTransform)).ToList();
                    lock (sync)
                    {
                        pending.AddRange(added);
                    }
                    return added;
                }

                public bool IsCustomized()
                {
                    lock (sync)
                    {
                        // True while any path waits to be written.
                        return pending.Count > 0;
                    }
                }

                public void InvalidateWhenFlushed()
                {
                    lock (sync)
                    {
                        // Pending paths are dropped without being written; the native list is
                        // untouched.
                        pending.Clear();
                    }
                }

                public void Flush()
                {
                    lock (sync)
                    {
                        // With nothing pending, the native page is neither locked nor changed.
                        if (pending.Count == 0)
                        {
                            return;
                        }
                        // The whole flush runs under sync, so pending cannot change while
                        // InsertPaths enumerates it; if the insert throws, pending is kept.
                        page.pageManager!.InsertPaths(pending.Select(path => path.PathAndTransform));
                        var nativePage = page.pageManager!.GetNativePage();
                        foreach (var path in pending)
                        {
                            // The same instances returned by Add are appended, so the native list
                            // need not be read again.
                            nativePage.AppendWritten(path);
                        }
                        // Cleared last, so the paths are never counted twice once they sit in the
                        // native list.
                        pending.Clear();
                    }
                }
            }

            /// <summary>
            /// Computes all of its geometry from the stored path and transform on each access.
            /// </summary>
            private class PendingPathObject : Content.PathObject
            {
                public PendingPathObject(Content.PathAndTransform pathAndTransform)
                {
                    PathAndTransform = pathAndTransform;
                }

                public Content.PathAndTransform PathAndTransform { get; }

                /// <summary>
                /// The bounding rectangle of every point of the transformed path's subpaths.
                /// </summary>
                public override Rectangle Bounds => Rectangle.BoundingRectangle(Path.Subpaths.SelectMany(subpath => subpath.Points));
                public override Path RawUntransformedPath => PathAndTransform.Path;
                /// <summary>
                /// Recomputed on each access; the result is not cached.
                /// </summary>
                public override Path Path => PathAndTransform.Transform * PathAndTransform.Path;
                public override AffineTransform Transform => PathAndTransform.Transform;
            }

            /// <summary>
            /// Read-only wrapper that forwards count, indexing and enumeration to the list it is
            /// given.
            /// </summary>
            private class ListImageObjectCollection : Content.ImageObjectCollection
            {
                private readonly IReadOnlyList<Content.ImageObject> items;
                public ListImageObjectCollection(IReadOnlyList<Content.ImageObject> items) { this.items = items; }
                public override int Count => items.Count;
                public override Content.ImageObject this[int index] => items[index];
                public override IEnumerator<Content.ImageObject> GetEnumerator() => items.GetEnumerator();
            }

            private class ListTextElementCollection : Content.TextElementCollection
            {
                private readonly IReadOnlyList<Content.TextElement> items;
                public ListTextElementCollection(IReadOnlyList<Content.TextElement> items) { this.items = items; }
                public override int Count => items.Count;
                public override Content.TextElement this[int index] => items[index];
                public override IEnumerator<Content.TextElement> GetEnumerator() => items.GetEnumerator();
            }

            private class ListOtherPageObjectsCollection : Content.OtherPageObjectsCollection
            {
                private readonly IReadOnlyList<Content.PageObject> items;
                public ListOtherPageObjectsCollection(IReadOnlyList<Content.PageObject> items) { this.items = items; }
                public override int Count => items.Count;
                public override Content.PageObject this[int index] => items[index];
                public override IEnumerator<Content.PageObject> GetEnumerator() => items.GetEnumerator();
            }
        }
    }
}
