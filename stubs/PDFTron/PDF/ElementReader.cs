// Stand-in for PDFTron's pdftron.PDF.ElementReader and ElementWriter (package not served): only
// the members the parts call. A writer in replacement mode sets the page's content to the
// elements written, which later readers and Convert.ToWord then see.

namespace pdftron.PDF
{
    public class ElementReader : IDisposable
    {
        private readonly Stack<(IReadOnlyList<Element> Elements, int Next)> m_levels = new();

        public void Begin(Page page)
        {
            m_levels.Push((page.Content, 0));
        }

        /// <summary>Descends into the current form; the stand-in's pages hold no forms.</summary>
        public void FormBegin()
        {
            m_levels.Push((Array.Empty<Element>(), 0));
        }

        public Element Next()
        {
            if (m_levels.Count == 0)
            {
                throw new PDFNetException("ElementReader.Next: Begin was not called.");
            }

            var (elements, next) = m_levels.Pop();
            m_levels.Push((elements, next + 1));
            return next < elements.Count ? elements[next] : null;
        }

        public void End()
        {
            m_levels.Pop();
        }

        public void Dispose()
        {
            m_levels.Clear();
        }
    }

    public class ElementWriter : IDisposable
    {
        public enum WriteMode
        {
            e_underlay,
            e_overlay,
            e_replacement,
        }

        private Page m_page;
        private WriteMode m_mode;
        private List<Element> m_written;

        public void Begin(Page page, WriteMode placement, bool page_coord_sys)
        {
            m_page = page;
            m_mode = placement;
            m_written = new List<Element>();
        }

        public void WriteElement(Element element)
        {
            m_written.Add(element);
        }

        public void End()
        {
            var content = m_mode == WriteMode.e_replacement
                ? m_written
                : m_mode == WriteMode.e_underlay
                    ? m_written.Concat(m_page.Content).ToList()
                    : m_page.Content.Concat(m_written).ToList();
            m_page.Content = content;
            m_page = null;
            m_written = null;
        }

        public void Dispose()
        {
        }
    }
}
