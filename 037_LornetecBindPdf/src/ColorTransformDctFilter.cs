namespace Lornetec.Bind.Pdf;

using System;
using System.Collections.Generic;
using UglyToad.PdfPig.Filters;
using UglyToad.PdfPig.Filters.Dct.JpegLibrary;
using UglyToad.PdfPig.Tokens;

// PdfPig's DCT filter with one decode decision changed.
//
// When the stream's decode parameters explicitly set ColorTransform to 0 and
// the JPEG carries no Adobe marker, an Adobe marker with transform 0 is
// inserted after SOI, so the samples are decoded without a YCbCr conversion.
// Every other stream takes PdfPig's unmodified path.
internal sealed class ColorTransformDctFilter : IFilter
{
	public bool IsSupported => true;

	private static readonly IFilter Inner = new JpegLibraryDctDecodeFilter();

	/// <summary>
	/// The length 14 counts the two length bytes plus the 12 bytes after them (5 + 2 + 2 + 2 + 1).
	/// </summary>
	private static readonly byte[] AdobeMarker =
	[
		0xFF, 0xEE, 0x00, 0x0E, // APP14, length 14
		.."Adobe"u8, // identifier
		0x00, 0x64, // DCT version 100
		0x00, 0x00, // flags0
		0x00, 0x00, // flags1
		0x00,       // transform 0
	];

	public Memory<byte> Decode(
		Memory<byte> input,
		DictionaryToken streamDictionary,
		IFilterProvider filterProvider,
		int filterIndex)
	{
		// Only an explicit 0 matches; an absent or non-numeric ColorTransform gives null. The FF
		// D8 check makes sure the marker lands after a real SOI.
		if (ColorTransform(streamDictionary, filterIndex) == 0 &&
			input.Span.StartsWith(new byte[] { 0xFF, 0xD8 }) &&
			!EmbeddedMetadata.HasAdobe(input.ToArray()))
		{
			// Insert the Adobe marker right after SOI.
			byte[] data =
			[
				.. input.Span[..2],
				.. AdobeMarker,
				.. input.Span[2..],
			];
			return Inner.Decode(data, streamDictionary, filterProvider, filterIndex);
		}
		return Inner.Decode(input, streamDictionary, filterProvider, filterIndex);
	}

	// §7.4.1: a filter's parameters may be given as a single dictionary or one
	// per filter in the chain.
	private static int? ColorTransform(DictionaryToken dict, int filterIndex)
	{
		IToken? parms = ImageCodec.Get(dict, ["DecodeParms", "DP"]);
		DictionaryToken? parm = parms switch
		{
			DictionaryToken d => d,
			ArrayToken a when filterIndex < a.Data.Count => a.Data[filterIndex] as DictionaryToken,
			_ => null,
		};

		NumericToken? ct = parm?.Data.GetValueOrDefault("ColorTransform") as NumericToken;
		return ct?.Int;
	}
}
