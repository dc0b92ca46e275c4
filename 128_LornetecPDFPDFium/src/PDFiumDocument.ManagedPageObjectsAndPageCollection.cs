/*
 * Builds a managed snapshot of a PDFium page's content objects and exposes it as typed
 * collections. It also adapts the document's page manager to the public page collection. Load
 * takes the global PDFium write lock and the document and page resource locks, then walks every
 * top-level object and recurses into form objects. Each object is sorted into a path, image, text
 * or other list, with its bounds and transforms mapped through the page transform. The typed views
 * share those lists with the owning collection, so paths added later appear in them. Page
 * collection methods forward to the page manager and turn PDFium failures into the library's own
 * exceptions.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Linq;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Images;
using Lornetec.PDF.PDFium.Annotations;
using Lornetec.PDF.PDFium.Annotations.Collections;
using Lornetec.PDF.PDFium.Content;
using Lornetec.PDF.PDFium.Forms;
using Lornetec.Utilities.NetStandard.Concurrency.ResourceManager;
using Lornetec.Utilities.NetStandard.Disposable;
using Size = Lornetec.PDF.Common.Primitives.Size;
using Primitives = Lornetec.PDF.Common.Primitives;
using static Lornetec.PDF.PDFium.PDFiumDocument.API;


namespace Lornetec.PDF.PDFium;


/// <summary>
/// Represents a PDF document using the PDFium library.
/// </summary>
public partial class PDFiumDocument : LockableDisposableBase
{
    private partial class ManagedPage : LockableDisposableBase
    {
        private partial class PdfiumPageObjectsCollection : PageObjectsCollection
        {
            /// <summary>
            /// Only reachable through Load. The four lists are kept by reference, not copied, and
            /// become the backing store that every typed view and every later path addition reads
            /// and writes.
            /// </summary>
            private PdfiumPageObjectsCollection(ManagedPage page, List<PdfiumPathObject> paths, List<PdfiumImageObject> images, List<PdfiumTextElement> texts, List<OtherPageObject> others)
            {
                _page = page;
                _paths = paths;
                _images = images;
                _texts = texts;
                _others = others;
            }


            /// <summary>
            /// Reads the object's bounding box from PDFium and maps it into page space with the
            /// given page transform. It serves top-level objects, form members and newly inserted
            /// paths alike.
            /// </summary>
            private static Primitives.Rectangle GetBounds(HFPDFPageObject pageObject, Primitives.AffineTransform pageTransform)
            {
                return FPDFPageObj_GetBounds(pageObject).AsRectangle(pageTransform);
            }


            /// <summary>
            /// The path, image and text matrix helpers all convert the PDFium matrix with the same
            /// AsAffineTransform(pageTransform, true) call, so the three kinds of matrix are
            /// expressed the same way relative to the page transform.
            /// </summary>
            private static Primitives.AffineTransform GetPathMatrix(HFPDFPageObject.Path path, Primitives.AffineTransform pageTransform)
            {
                return FPDFPath_GetMatrix(path).AsAffineTransform(pageTransform, true);
            }

            private static Primitives.AffineTransform GetImageMatrix(HFPDFPageObject.Image image, Primitives.AffineTransform pageTransform)
            {
                return FPDFImageObj_GetMatrix(image).AsAffineTransform(pageTransform, true);
            }

            private static Primitives.AffineTransform GetTextMatrix(HFPDFPageObject.Text text, Primitives.AffineTransform pageTransform)
            {
                return FPDFText_GetMatrix(text).AsAffineTransform(pageTransform, true);
            }

            private static void SetText(HFPDFPageObject.Text text, string value)
            {
                FPDFText_SetText(text, value);
            }


            /// <summary>
            /// Each view is created on first access and cached. It holds only a reference back to
            /// this collection, so it always reads the current lists rather than a copy taken at
            /// creation.
            /// </summary>
            public override PathObjectCollection PathObjects
            {
                get { return _pathObjects ??= new PagePathObjectCollection(this); }
            }

            public override ImageObjectCollection ImageObjects
            {
                get { return _imageObjects ??= new PageImageObjectCollection(this); }
            }

            public override TextElementCollection TextElements
            {
                get { return _textElements ??= new PageTextElementCollection(this); }
            }

            public override OtherPageObjectsCollection OtherPageObjects
            {
                get { return _otherPageObjects ??= new PageOtherObjectsCollection(this); }
            }


            /// <summary>
            /// PreventDispose keeps the page alive while its native handle and transform are in
            /// use. The global ThreadUnsafeLibraries write lock is taken first, then one combined
            /// lock over the document resources plus the page's z2deqHUWweW read and nggeqXP0PCk
            /// write locks. The path Add methods acquire the global lock before their page lock in
            /// the same order.
            /// </summary>
            public static PdfiumPageObjectsCollection Load(ManagedPage page)
            {
                using (page.PreventDispose())
                {
                    var pdfPage = page.GetHfpdfPage();
                    // The transform from gLgeXPulGWi is read once and reused for every bound and
                    // matrix in this walk, including content nested inside forms.
                    var pageTransform = page.gLgeXPulGWi();

                    using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                    {
                        using (page.GetOwningDocument()
                                   .GetPdfiumResources()
                                   .Bl8eHkcu3B2()
                                   .Write.And(page.GetInternalPageResources().z2deqHUWweW.Read, page.GetInternalPageResources().nggeqXP0PCk.Write)
                                   .Acquire())
                        {
                            var paths = new List<PdfiumPathObject>();
                            var images = new List<PdfiumImageObject>();
                            var texts = new List<PdfiumTextElement>();
                            var others = new List<OtherPageObject>();
                            // Only top-level objects are counted here. Objects inside forms are
                            // reached through the recursion in CollectPageObject, so the lists can
                            // end up with more entries than count. With a count of zero the loop
                            // does nothing and an empty collection is returned.
                            int count = FPDFPage_CountObjects(pdfPage);
                            for (int index = 0; index < count; index++)
                            {
                                CollectPageObject(FPDFPage_GetObject(pdfPage, index), page, paths, images, texts, others, pageTransform);
                            }

                            return new PdfiumPageObjectsCollection(page, paths, images, texts, others);
                        }
                    }
                }
            }


            /// <summary>
            /// transform is the incoming base matrix times the accumulated form matrix. Both are
            /// identity at the top level, since Load passes neither, and baseTransform is only
            /// passed through unchanged. Example: a path with matrix P sits inside form F2 (matrix
            /// B), which sits inside form F1 (matrix A). F1 sets formMatrix to A and recurses; F2
            /// receives A, sets formMatrix to A*B and recurses. The path receives A*B, so its
            /// stored transform is A*B*P.
            /// </summary>
            private static void CollectPageObject(HFPDFPageObject pageObject, ManagedPage page, ICollection<PdfiumPathObject> paths, ICollection<PdfiumImageObject> images, ICollection<PdfiumTextElement> texts, ICollection<OtherPageObject> others, Primitives.AffineTransform pageTransform, Primitives.AffineTransform? baseTransform = null, Primitives.AffineTransform? formMatrix = null)
            {
                var baseMatrix = baseTransform ?? Primitives.AffineTransform.Identity;
                var transform = baseMatrix * (formMatrix ?? Primitives.AffineTransform.Identity);

                switch (pageObject)
                {
                    // A form is recorded in others with its own bounds, and its members are also
                    // collected into their typed lists. Form content is therefore represented both
                    // as the form's box and once per member.
                    case HFPDFPageObject.Form:
                        others.Add(new OtherPageObject(GetBounds(pageObject, pageTransform)));

                        int count = FPDFFormObj_CountObjects(pageObject);
                        // formMatrix is updated only after transform was computed above. The new
                        // product therefore reaches the children, while this form's own entry uses
                        // only its bounds.
                        formMatrix ??= Primitives.AffineTransform.Identity;
                        formMatrix *= FPDFFormObj_GetMatrix(pageObject).AsAffineTransform(pageTransform, true);

                        for (int index = 0; index < count; index++)
                        {
                            // Each child handle is disposed as soon as its recursive call returns.
                            using (var child = FPDFFormObj_GetObject(pageObject, index))
                            {
                                CollectPageObject(child, page, paths, images, texts, others, pageTransform, baseTransform, formMatrix);
                            }
                        }

                        break;

                    case HFPDFPageObject.Path path:
                        // Bounds and geometry come from PDFium through the page transform, while
                        // the stored matrix puts the accumulated form transform in front of the
                        // path's own matrix.
                        paths.Add(new PdfiumPathObject(GetBounds(path, pageTransform), FPDFPath_GetPath(path, pageTransform), transform * GetPathMatrix(path, pageTransform)));
                        break;

                    case HFPDFPageObject.Image image:
                        // An image inside a form gets the accumulated form transform followed by
                        // its own image matrix, the same as paths and text.
                        var matrix = GetImageMatrix(image, pageTransform);
                        images.Add(new PdfiumImageObject(page, image, GetBounds(image, pageTransform), transform * matrix, FPDFPageObj_GetBlendMode(image)));
                        break;

                    case HFPDFPageObject.Text text:
                        // Only bounds, the combined matrix and the blend mode are captured; the
                        // text content itself is not read here.
                        texts.Add(new PdfiumTextElement(GetBounds(pageObject, pageTransform), transform * GetTextMatrix(text, pageTransform), FPDFPageObj_GetBlendMode(text)));
                        break;

                    // Every object kind other than form, path, image or text contributes only its
                    // bounds.
                    default:
                        others.Add(new OtherPageObject(GetBounds(pageObject, pageTransform)));
                        break;
                }
            }


            /// <summary>
            /// View over the shared _paths list. Of the four views, it is the only one that can add
            /// objects to the page.
            /// </summary>
            private class PagePathObjectCollection : PathObjectCollection
            {
                private readonly PdfiumPageObjectsCollection _pageObjects;


                public PagePathObjectCollection(PdfiumPageObjectsCollection pageObjects)
                {
                    _pageObjects = pageObjects;
                }


                public override int Count
                {
                    get { return _pageObjects._paths.Count; }
                }

                public override Content.PathObject this[int index]
                {
                    get { return _pageObjects._paths[index]; }
                }


                /// <summary>
                /// Walks by position and re-reads Count on every step instead of using the List
                /// enumerator. Paths appended during iteration are therefore also yielded, and a
                /// change to the list does not trip the List version check.
                /// </summary>
                public override IEnumerator<Content.PathObject> GetEnumerator()
                {
                    int index = 0;

                    while (index < _pageObjects._paths.Count)
                    {
                        yield return _pageObjects._paths[index];
                        index++;
                    }
                }

                /// <summary>
                /// Inserts into the native page first, under the global lock and the page's
                /// z2deqHUWweW write lock. Bounds are read back from the inserted object. The
                /// managed object, however, stores the caller's path and transform (identity when
                /// null), not values read back from PDFium.
                /// </summary>
                public override Content.PathObject Add(Common.Drawing.Path path, Primitives.AffineTransform? transform = null)
                {
                    using (_pageObjects._page.PreventDispose())
                    {
                        var pdfPage = _pageObjects._page.GetHfpdfPage();
                        var pageTransform = _pageObjects._page.oxQeXIkSJ9B();

                        using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                        {
                            using (_pageObjects._page.GetInternalPageResources().z2deqHUWweW.Write.Acquire())
                            {
                                var pathObject = new PdfiumPathObject(GetBounds(FPDFPage_InsertPath(pdfPage, path, transform, pageTransform), pageTransform), path, transform ?? Primitives.AffineTransform.Identity);

                                _pageObjects._paths.Add(pathObject);
                                // QKEeHSmeDwo runs while both locks are still held, after the
                                // managed list already contains the new path.
                                _pageObjects._page.QKEeHSmeDwo();

                                return pathObject;
                            }
                        }
                    }
                }

                /// <summary>
                /// Each path is wrapped with the single-argument PathAndTransform constructor and
                /// forwarded to the batch overload, so the whole batch is inserted under one
                /// acquisition of the locks.
                /// </summary>
                public override IEnumerable<Content.PathObject> Add(IEnumerable<Common.Drawing.Path> paths)
                {
                    return Add(paths.Select(path => new Content.PathAndTransform(path)));
                }

                public override IEnumerable<Content.PathObject> Add(IEnumerable<Content.PathAndTransform> pathsAndTransforms)
                {
                    using (_pageObjects._page.PreventDispose())
                    {
                        var pdfPage = _pageObjects._page.GetHfpdfPage();
                        var pageTransform = _pageObjects._page.oxQeXIkSJ9B();
                        var added = new List<PdfiumPathObject>();

                        try
                        {
                            using (ThreadUnsafeLibraries.Instance.Lock.Write.Acquire())
                            {
                                using (_pageObjects._page.GetInternalPageResources().z2deqHUWweW.Write.Acquire())
                                {
                                    // The input is enumerated here, inside both locks, so a lazily
                                    // produced sequence runs its own code while the locks are
                                    // held. If insertion or enumeration throws, the loop stops
                                    // with the earlier paths already on the native page.
                                    foreach (var item in pathsAndTransforms)
                                    {
                                        var pathObject = new PdfiumPathObject(GetBounds(FPDFPage_InsertPath(pdfPage, item.Path, item.Transform, pageTransform), pageTransform), item.Path, item.Transform ?? Primitives.AffineTransform.Identity);
                                        added.Add(pathObject);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Records whatever was inserted before a failure, so the managed list
                            // matches the native page, and QKEeHSmeDwo runs even on failure. This
                            // block runs after both locks are released but still inside
                            // PreventDispose. The list is returned only when no exception
                            // occurred.
                            _pageObjects._paths.AddRange(added);
                            _pageObjects._page.QKEeHSmeDwo();
                        }

                        return added;
                    }
                }
            }


            /// <summary>
            /// Read-only view over the shared images list; the text and other-object views below
            /// follow the same pattern over their own lists.
            /// </summary>
            private class PageImageObjectCollection : ImageObjectCollection
            {
                private readonly PdfiumPageObjectsCollection _pageObjects;


                public PageImageObjectCollection(PdfiumPageObjectsCollection pageObjects)
                {
                    _pageObjects = pageObjects;
                }


                public override int Count
                {
                    get { return _pageObjects._images.Count; }
                }

                public override Content.ImageObject this[int index]
                {
                    get { return _pageObjects._images[index]; }
                }


                /// <summary>
                /// Returns the List enumerator, which throws InvalidOperationException if the list
                /// changes mid-enumeration, unlike the index loop in the path view.
                /// </summary>
                public override IEnumerator<Content.ImageObject> GetEnumerator()
                {
                    return _pageObjects._images.GetEnumerator();
                }
            }


            private class PageTextElementCollection : TextElementCollection
            {
                private readonly PdfiumPageObjectsCollection _pageObjects;


                public PageTextElementCollection(PdfiumPageObjectsCollection pageObjects)
                {
                    _pageObjects = pageObjects;
                }


                public override int Count
                {
                    get { return _pageObjects._texts.Count; }
                }

                public override Content.TextElement this[int index]
                {
                    get { return _pageObjects._texts[index]; }
                }


                public override IEnumerator<Content.TextElement> GetEnumerator()
                {
                    return _pageObjects._texts.GetEnumerator();
                }
            }


            private class PageOtherObjectsCollection : OtherPageObjectsCollection
            {
                private readonly PdfiumPageObjectsCollection _pageObjects;


                public PageOtherObjectsCollection(PdfiumPageObjectsCollection pageObjects)
                {
                    _pageObjects = pageObjects;
                }


                public override int Count
                {
                    get { return _pageObjects._others.Count; }
                }

                public override Content.PageObject this[int index]
                {
                    get { return _pageObjects._others[index]; }
                }


                public override IEnumerator<Content.PageObject> GetEnumerator()
                {
                    return _pageObjects._others.GetEnumerator();
                }
            }
        }
    }

    private partial class PageCollectionReference : PageCollection
    {
        /// <summary>
        /// Every member fetches the page manager through this document on each call rather than
        /// caching it.
        /// </summary>
        private readonly PDFiumDocument _document;

        public PageCollectionReference(PDFiumDocument document)
        {
            _document = document;
        }


        public override int Count
        {
            get { return _document.GetPageManager().Count; }
        }

        /// <summary>
        /// A new PageImpl wrapper is created on every indexer access, so two reads of the same
        /// index give distinct wrapper objects.
        /// </summary>
        public override Page this[int index]
        {
            get { return new PageImpl(_document.GetPageManager()[index]); }
        }


        /// <summary>
        /// Creating a blank page turns a PDFium failure into UnknownErrorException, whereas the
        /// copying overloads turn it into ContentUnreadableException.
        /// </summary>
        public override AddedPageInformation Add(Size size)
        {
            try
            {
                return new AddedPageInformationImpl(_document.GetPageManager().InsertBlankPageAtEnd(size));
            }
            catch (PDFiumMethodFailedException e)
            {
                throw new UnknownErrorException(e);
            }
        }

        public override AddedPageInformation Add(Page page)
        {
            try
            {
                return new AddedPageInformationImpl(_document.GetPageManager().CopyAtEnd(page));
            }
            catch (PDFiumMethodFailedException e)
            {
                throw new ContentUnreadableException(e);
            }
        }

        /// <summary>
        /// Select is deferred. The AddedPageInformationImpl wrappers are built when the result is
        /// enumerated, after this try block has exited, and fresh wrappers are made on each
        /// enumeration.
        /// </summary>
        public override IEnumerable<AddedPageInformation> Add(IEnumerable<Page> pages)
        {
            try
            {
                return _document.GetPageManager().CopyAtEnd(pages).Select(added => new AddedPageInformationImpl(added));
            }
            catch (PDFiumMethodFailedException e)
            {
                throw new ContentUnreadableException(e);
            }
        }

        public override IEnumerable<AddedPageInformation> Add(PDFiumDocument document)
        {
            try
            {
                return _document.GetPageManager().CopyAllAtEnd(document).Select(added => new AddedPageInformationImpl(added));
            }
            catch (PDFiumMethodFailedException e)
            {
                throw new ContentUnreadableException(e);
            }
        }

        /// <summary>
        /// Uses the same exception mapping as Add(Size); how index is validated is up to the page
        /// manager.
        /// </summary>
        public override AddedPageInformation InsertAt(int index, Size size)
        {
            try
            {
                return new AddedPageInformationImpl(_document.GetPageManager().InsertBlankPageAt(index, size));
            }
            catch (PDFiumMethodFailedException e)
            {
                throw new UnknownErrorException(e);
            }
        }

        public override AddedPageInformation InsertAt(int index, Page page)
        {
            try
            {
                return new AddedPageInformationImpl(_document.GetPageManager().CopyAt(index, page));
            }
            catch (PDFiumMethodFailedException e)
            {
                throw new ContentUnreadableException(e);
            }
        }

        /// <summary>
        /// The same deferred Select applies here as in Add(IEnumerable&lt;Page&gt;), so wrappers
        /// are built only when the caller enumerates the result.
        /// </summary>
        public override IEnumerable<AddedPageInformation> InsertAt(int index, IEnumerable<Page> pages)
        {
            try
            {
                return _document.GetPageManager().CopyAt(index, pages).Select(added => new AddedPageInformationImpl(added));
            }
            catch (PDFiumMethodFailedException e)
            {
                throw new ContentUnreadableException(e);
            }
        }
    }
}
