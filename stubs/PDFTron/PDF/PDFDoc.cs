// Stand-in for PDFTron's pdftron.PDF.PDFDoc and PageIterator (package not served): only the
// members the parts call. Pages are read with PdfPig and kept in memory; Save copies the pages
// with PdfPig's PdfDocumentBuilder (the pages as read; in-memory content edits are not written).
using pdftron.SDF;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Writer;

namespace pdftron.PDF
{
    public class PDFDoc : IDisposable
    {
        public enum InsertFlag
        {
            e_none,
            e_insert_bookmark,
        }

        private readonly PdfDocument m_document;
        private readonly List<Page> m_pages;
        private readonly SDFDoc m_sdf;

        public PDFDoc()
        {
            m_pages = new List<Page>();
            m_sdf = new SDFDoc(null);
        }

        public PDFDoc(string filepath)
        {
            try
            {
                m_document = PdfDocument.Open(filepath);
            }
            catch (Exception e) when (!(e is FileNotFoundException))
            {
                throw new PDFNetException($"PDFDoc: cannot open '{filepath}': {e.Message}");
            }

            m_pages = Enumerable.Range(1, m_document.NumberOfPages).Select(n => new Page(m_document, n)).ToList();
            m_sdf = new SDFDoc(m_document);
        }

        internal IReadOnlyList<Page> Pages => m_pages;

        public int GetPageCount() => m_pages.Count;

        /// <summary>Pages are numbered from 1.</summary>
        public Page GetPage(int page_number) => m_pages[page_number - 1];

        public SDFDoc GetSDFDoc() => m_sdf;

        public PageIterator GetPageIterator(int page_number) => new PageIterator(page_number);

        public void PageRemove(PageIterator page_itr)
        {
            m_pages.RemoveAt(page_itr.PageNumber - 1);
        }

        /// <summary>Inserts pages start_page..end_page of src_doc before insert_before_page.</summary>
        public void InsertPages(int insert_before_page, PDFDoc src_doc, int start_page, int end_page, InsertFlag flag)
        {
            var pages = src_doc.m_pages.Skip(start_page - 1).Take(end_page - start_page + 1).ToList();
            m_pages.InsertRange(insert_before_page - 1, pages);
        }

        public void Save(string path, SDFDoc.SaveOptions flags)
        {
            using var builder = new PdfDocumentBuilder();
            foreach (var page in m_pages)
            {
                builder.AddPage(page.Document, page.Number);
            }

            File.WriteAllBytes(path, builder.Build());
        }

        public void Dispose()
        {
            m_document?.Dispose();
        }
    }

    public class PageIterator
    {
        internal PageIterator(int pageNumber)
        {
            PageNumber = pageNumber;
        }

        internal int PageNumber { get; }
    }
}
