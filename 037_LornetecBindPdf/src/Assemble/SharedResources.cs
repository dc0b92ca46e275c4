using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// One indirect resource per base font and per opacity, shared by every overlay on the
/// document instead of one copy per page.
/// </summary>
internal sealed class SharedResources
{
    private QPdfDoc _doc;
    private readonly Dictionary<string, QPdfObject> _fonts = [];
    private readonly Dictionary<double, QPdfObject> _gStates = [];

    public SharedResources(QPdfDoc doc) => _doc = doc;

    /// <summary>
    /// Cached by base font name, so every page references one indirect object.
    /// </summary>
    public QPdfObject Font(string baseFont)
    {
        if (_fonts.TryGetValue(baseFont, out var font))
        {
            return font;
        }

        var dict = _doc.CreateDict();
        dict.ReplaceKey("/Type", _doc.CreateName("/Font"));
        dict.ReplaceKey("/Subtype", _doc.CreateName("/Type1"));
        dict.ReplaceKey("/BaseFont", _doc.CreateName("/" + baseFont));

        // A fixed encoding, so the codes the overlay writes map to known glyphs.
        dict.ReplaceKey("/Encoding", _doc.CreateName("/WinAnsiEncoding"));

        return _fonts[baseFont] = dict.MakeIndirect();
    }

    public QPdfObject Alpha(double alpha)
    {
        // Keyed by the exact double, so values that round to the same AlphaKey still create
        // separate objects.
        if (_gStates.TryGetValue(alpha, out var state))
        {
            return state;
        }

        var dict = _doc.CreateDict();
        dict.ReplaceKey("/Type", _doc.CreateName("/ExtGState"));
        // /ca is the fill opacity and /CA the stroke opacity. Both get the same value.
        dict.ReplaceKey("/ca", _doc.CreateReal(alpha));
        dict.ReplaceKey("/CA", _doc.CreateReal(alpha));

        return _gStates[alpha] = dict.MakeIndirect();
    }
}
