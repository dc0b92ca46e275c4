using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Concurrency;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument : LockableDisposableBase
    {
        /// <summary>The native handle of this document, for the page managers' native calls.</summary>
        internal API.HFPDFDocument Handle => handle;

        /// <summary>
        /// The document's own resource set: page-manager and page code lock the page list and the
        /// native document through it.
        /// </summary>
        private ConcurrencyResourceSet GetPdfiumResources()
        {
            return concurrencyResources;
        }

        /// <summary>
        /// The locks of one document. Registration order is also the order in which they are taken
        /// together, so the page list always comes before the native document.
        /// </summary>
        private class ConcurrencyResourceSet : ResourceManager
        {
            private readonly Resource pageList;
            private readonly Resource document;

            public ConcurrencyResourceSet()
                : base(null)
            {
                pageList = RegisterResource();
                document = RegisterResource();
                NativeLibraryLimitations = RegisterResource();
                ThreadNeutralMethods = RegisterResource();
            }

            /// <summary>Calls into the native document that must not overlap.</summary>
            public Resource NativeLibraryLimitations { get; }

            /// <summary>Methods that may run on any thread but not alongside a save.</summary>
            public Resource ThreadNeutralMethods { get; }

            /// <summary>The list of pages (count, order and page indices).</summary>
            public Resource GetPageListAccess() => pageList;

            /// <summary>The native document structure.</summary>
            public Resource GetDocumentAccess() => document;
        }

        /// <summary>The native handle together with the document that owns it.</summary>
        private class DocumentHandleContext
        {
            public DocumentHandleContext(API.HFPDFDocument handle, PDFiumDocument document)
            {
                Handle = handle;
                Document = document;
            }

            public API.HFPDFDocument Handle { get; }

            public PDFiumDocument Document { get; }
        }
    }
}
