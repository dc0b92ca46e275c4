namespace Lornetec.Bind.Pdf;

using System.Collections.Generic;
using UglyToad.PdfPig.Filters;
using UglyToad.PdfPig.Filters.Jbig2.PdfboxJbig2;
using UglyToad.PdfPig.Filters.Jpx.OpenJpeg;

// PdfPig's stock DecodeFilterProvider with only DCTDecode changed, and only
// for that: the rest of the registration mirrors the library (same instances,
// same keys), so decode behaviour is otherwise unchanged.
internal sealed class BindFilterProvider : BaseFilterProvider
{
	/// <summary>
	/// Single shared instance; the filters it holds are created once and reused for every stream.
	/// </summary>
	public static BindFilterProvider Instance { get; } = new();

	private BindFilterProvider()
		: base(Filters())
	{
	}

	private static Dictionary<string, IFilter> Filters()
	{
		IFilter ascii85 = new Ascii85Filter();
		IFilter asciiHex = new AsciiHexDecodeFilter();
		IFilter ccittFax = new CcittFaxDecodeFilter();
		// The only entry that differs from the stock provider.
		IFilter dct = new ColorTransformDctFilter();
		IFilter flate = new FlateFilter();
		IFilter lzw = new LzwFilter();
		IFilter runLength = new RunLengthFilter();

		// Long and abbreviated names map to the same instance. JBIG2 and JPX are registered under
		// their full names only.
		return new Dictionary<string, IFilter>
		{
			["ASCII85Decode"] = ascii85,
			["A85"] = ascii85,
			["ASCIIHexDecode"] = asciiHex,
			["AHx"] = asciiHex,
			["CCITTFaxDecode"] = ccittFax,
			["CCF"] = ccittFax,
			["DCTDecode"] = dct,
			["DCT"] = dct,
			["FlateDecode"] = flate,
			["Fl"] = flate,
			["LZWDecode"] = lzw,
			["LZW"] = lzw,
			["RunLengthDecode"] = runLength,
			["RL"] = runLength,
			["JBIG2Decode"] = new PdfboxJbig2DecodeFilter(),
			["JPXDecode"] = new OpenJpegJpxDecodeFilter(),
		};
	}
}
