// Stand-in for PDFTron's pdftron.SDF.SDFDoc (package not served): only the members the parts call.
using UglyToad.PdfPig;
using UglyToad.PdfPig.Tokens;

namespace pdftron.SDF
{
    public class SDFDoc
    {
        /// <summary>Flags of PDFDoc.Save; the stand-in always writes a full, compacted file.</summary>
        [Flags]
        public enum SaveOptions
        {
            e_omit_xref = 0x01,
            e_linearized = 0x02,
            e_incremental = 0x04,
            e_remove_unused = 0x08,
            e_hex_strings = 0x10,
            e_compatibility = 0x20,
        }

        private readonly Obj m_trailer;

        internal SDFDoc(PdfDocument document)
        {
            // The trailer view carries the catalog under Root; a new empty document has none yet.
            var entries = new Dictionary<NameToken, IToken>();
            if (document != null)
            {
                entries[NameToken.Create("Root")] = document.Structure.Catalog.CatalogDictionary;
            }

            m_trailer = new Obj(new DictionaryToken(entries), token => Resolve(document, token));
        }

        public Obj GetTrailer() => m_trailer;

        internal static IToken Resolve(PdfDocument document, IToken token)
        {
            while (document != null && token is IndirectReferenceToken reference)
            {
                token = document.Structure.GetObject(reference.Data).Data;
            }

            return token;
        }
    }
}
