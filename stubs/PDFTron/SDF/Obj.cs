// Stand-in for PDFTron's pdftron.SDF.Obj (package not served): only the members the parts call.
// An Obj is a view of a PdfPig token; dictionary entries are copied so Erase changes this
// in-memory view (the file on disk is not touched).
using UglyToad.PdfPig.Tokens;

namespace pdftron.SDF
{
    public class Obj
    {
        private readonly IToken m_token;
        private readonly Func<IToken, IToken> m_resolve;
        private readonly Dictionary<string, IToken> m_entries;
        private readonly Dictionary<string, Obj> m_children = new Dictionary<string, Obj>();
        private readonly Dictionary<int, Obj> m_items = new Dictionary<int, Obj>();

        internal Obj(IToken token, Func<IToken, IToken> resolve)
        {
            m_token = token;
            m_resolve = resolve;
            var dictionary = token as DictionaryToken ?? (token as StreamToken)?.StreamDictionary;
            if (dictionary != null)
            {
                m_entries = dictionary.Data.ToDictionary(kv => kv.Key, kv => kv.Value);
            }
        }

        public bool IsDict() => m_entries != null;

        public bool IsArray() => m_token is ArrayToken;

        /// <summary>Entry of a dictionary, or null when the key is absent (or this is no dictionary).</summary>
        public Obj FindObj(string key)
        {
            if (m_entries == null || !m_entries.TryGetValue(key, out var value))
            {
                return null;
            }

            if (!m_children.TryGetValue(key, out var child))
            {
                child = new Obj(m_resolve(value), m_resolve);
                m_children[key] = child;
            }

            return child;
        }

        public void Erase(string key)
        {
            if (m_entries == null)
            {
                throw new PDFNetException("Obj.Erase: not a dictionary.");
            }

            m_entries.Remove(key);
            m_children.Remove(key);
        }

        public int Size() => m_token is ArrayToken array ? array.Length : m_entries?.Count ?? 0;

        public Obj GetAt(int index)
        {
            if (!(m_token is ArrayToken array))
            {
                throw new PDFNetException("Obj.GetAt: not an array.");
            }

            if (!m_items.TryGetValue(index, out var item))
            {
                item = new Obj(m_resolve(array.Data[index]), m_resolve);
                m_items[index] = item;
            }

            return item;
        }

        public string GetName()
        {
            if (m_token is NameToken name)
            {
                return name.Data;
            }

            throw new PDFNetException("Obj.GetName: not a name.");
        }
    }
}
