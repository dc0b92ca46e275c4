using System.Text;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf;

internal sealed record SpanProperties(Operand? Inline, QPdfDict? Named)
{
    /// <summary>
    /// True when any key appears in either the inline dictionary or the named one.
    /// </summary>
    public bool HasAny(string[] keys) => keys.Any(k => Inline?[k] is not null || Named?.HasKey(k) == true);

    public string? Text(string key)
    {
        // An inline value wins over the named entry. Only inline operand text goes through
        // PdfText.Decode.
        Operand? v = Inline?[key];
        if (v is not null)
            return PdfText.Decode(v.Text);
        return Named?.GetValueOrDefault<QPdfString>(key)?.Value;
    }

    public int? Mcid
    {
        get
        {
            Operand? v = Inline?["/MCID"];
            // Only a numeric inline operand counts. Any other kind falls through to the named
            // dictionary.
            if (v is { Kind: OperandKind.Number })
                return (int)v.Number;
            return Named?.GetValueOrDefault<QPdfInteger>("/MCID")?.Value;
        }
    }

    public string? InlineWithout(string[] keys, byte[] content)
    {
        // Render the properties dictionary with the named keys removed, byte-exact
        // for the retained values. A `BDC` operand can be an inline dictionary (/P<<…>>)
        // or a name (/P /Span1) referring to the resources properties entry; both forms
        // are handled.
        StringBuilder sb = new StringBuilder("<<");
        if (Inline is not null)
        {
            for (int i = 0; i < Inline.Entries.Count; i++)
            {
                if (keys.Contains(Inline.Entries[i].Key))
                    continue;
                // The slice runs from the key's start to the value's end, so each key and value
                // keep their original bytes and spacing.
                int start = Inline.KeyStarts[i];
                sb.Append(' ').Append(System.Text.Encoding.Latin1.GetString(content, start, Inline.Entries[i].Value.End - start));
            }
        }
        else
        {
            // With no inline dictionary, Named must be set. "/BindStripped" is never copied out.
            foreach (string k in Named!.GetKeys().Where(k => !keys.Contains(k) && k != "/BindStripped"))
            {
                QPdfObject v = Named.GetKey(k);
                if (v.IsIndirect())
                    continue;
                sb.Append(' ').Append(k).Append(' ').Append(v.Unparse());
            }
        }

        return sb.Append(" >>").ToString();
    }
}
