using System.Collections;
using System.Collections.Generic;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        /// <summary>
        /// A read-only list of the sizes of the pages of a document.
        /// </summary>
        public abstract class PageSizesCollection : IReadOnlyList<Size>
        {
            public abstract int Count { get; }

            /// <summary>
            /// Indexes run from 0 to Count minus 1, one size per page in page order.
            /// </summary>
            public abstract Size this[int index] { get; }

            public abstract IEnumerator<Size> GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
