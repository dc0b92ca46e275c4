using UglyToad.PdfPig;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// <summary>
///     Size and object census for a document, as one line of text.  Every plain object
///     in the cross-reference table is counted under a kind: patterns and shadings by
///     their own keys, then by <c>/Type</c> and <c>/Subtype</c>, annotations by their
///     <c>/Rect</c>, and whatever is left as a stream or as other.
/// </summary>
public static class PdfFacts
{
    /// <summary>
    /// Throws only on running out of memory; any other failure still yields the size and the
    /// exception type name. A result looks like "5120 bytes, 2 pages, not encrypted, objects:
    /// Catalog 1, Font 3, Page 2, Pages 1".
    /// </summary>
    public static string Of(byte[] pdf)
    {
        // The using is inside the try, so a failure while closing the document is reported the
        // same way.
        try
        {
            using PdfDocument doc = PdfDocument.Open(pdf);
            // Ordinal sorting keeps the kinds in a fixed order from run to run.
            SortedDictionary<string, int> census = new(StringComparer.Ordinal);
            foreach (var reference in doc.Structure.CrossReferenceTable.ObjectOffsets.Keys)
            {
                var body = doc.Structure.GetObject(reference).Data;
                // Objects that are neither streams nor dictionaries, such as arrays or numbers,
                // count as other.
                var kind = body is StreamToken s ? Kind(s.StreamDictionary, true) : Kind(body as DictionaryToken, false);
                census[kind] = census.GetValueOrDefault(kind) + 1;
            }
            return $"{pdf.Length} bytes, {doc.NumberOfPages} pages, {(doc.IsEncrypted ? "encrypted" : "not encrypted")}, objects: {string.Join(", ", census.Select(k => $"{k.Key} {k.Value}"))}";

            static string Kind(DictionaryToken? dict, bool stream)
            {
                if (dict is null)
                {
                    return "other";
                }
                // A numeric /PatternType, giving e.g. Pattern1, wins over every later test; a
                // non-numeric one falls through.
                if (dict.TryGet(NameToken.Create("PatternType"), out var patternType) && patternType is NumericToken n)
                {
                    return $"Pattern{n.Int}";
                }
                if (Has("ShadingType"))
                {
                    return "Shading";
                }
                // Arms are tried in order: an image or form stream, an annotation with /Rect, any
                // font, a listed /Type, then stream or other.
                return (Name("Type"), Name("Subtype")) switch
                {
                    ("XObject" or null, "Image" or "Form") when stream => Name("Subtype")!,
                    (null or "Annot", not null) when Has("Rect") => "Annot",
                    ("Font", _) => "Font",
                    (var t and ("Page" or "XRef" or "Pages" or "Catalog" or "ObjStm" or "FontDescriptor" or "ExtGState" or "Metadata"), _) => t,
                    _ => stream ? "stream" : "other"
                };

                string? Name(string key)
                {
                    return dict.TryGet(NameToken.Create(key), out var token) && token is NameToken name ? name.Data : null;
                }

                bool Has(string key)
                {
                    return dict.ContainsKey(NameToken.Create(key));
                }
            }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            return $"{pdf.Length} bytes, unreadable ({e.GetType().Name})";
        }
    }
}
