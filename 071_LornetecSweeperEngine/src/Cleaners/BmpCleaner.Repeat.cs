/*
 * Scans and cleans BMP files by pairing the generic image cleaner with a header parser for bitmaps
 * whose pixel data is an embedded JPEG or PNG. Scan and Clean both read the whole input into one
 * byte array. They run the image cleaner on a fresh MemoryStream over it, then hand any embedded
 * image to the dispatcher as a child named embedded.jpg or embedded.png. When policy keeps every
 * found entry, Clean returns the bytes as they are or splices a cleaned child back in with
 * ReplaceTrailer; otherwise it re-encodes through ImageSharp and reports the kinds it could not
 * keep or replace.
 */
using System.Buffers.Binary;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Bmp;
using ImageSharpImage = SixLabors.ImageSharp.Image;
using ImageSharpImageExtensions = SixLabors.ImageSharp.ImageExtensions;

namespace Lornetec.Sweeper.Engine.Cleaners;

// Cleaner for Windows bitmaps. A BMP whose compression field says BI_JPEG or
// BI_PNG carries a complete JPEG or PNG file as its pixel data. The header is
// parsed directly to find such an embedded image, which is then scanned and
// cleaned as a file of its own. When metadata has to go, the image is
// re-encoded as a bitmap with SixLabors.ImageSharp, skipping all metadata.
internal sealed class BmpCleaner : ICleaner
{
	private static readonly byte[] JpegMagic = {0xFF, 0xD8, 0xFF};
	private static readonly byte[] PngMagic = {0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A};
	/// <summary>
	/// Does the format-level scan and the access check; this class only adds the embedded-image
	/// handling on top of it.
	/// </summary>
	private readonly ImageCleaner _ImageCleaner;
	private readonly IDispatchingCleaner _Dispatcher;

	public BmpCleaner(ImageCleaner imageCleaner, IDispatchingCleaner dispatcher)
	{
		_ImageCleaner = imageCleaner;
		_Dispatcher = dispatcher;
	}

	public IEnumerable<IssueItem> CheckAccess(IPasswordResolver passwords, ResourceNode path, Stream stream)
	{
		return _ImageCleaner.CheckAccess(passwords, path, stream);
	}

	public void Scan(Config config, ScanReportBuilder report, ResourceNode path, Stream stream)
	{
		// Rewinds when possible so the whole file is read; a non-seekable stream is read from
		// wherever it currently is.
		if (stream.CanSeek)
			stream.Position = 0;

		var data = stream.ReadFully();

		// Each consumer gets its own MemoryStream over the same array, so the image cleaner's
		// reads never move a position later steps depend on.
		_ImageCleaner.Scan(config, report, path, new MemoryStream(data));

		// A trailer is found only when the header passes every check in TryParseImageTrailer;
		// plain bitmaps are scanned as images alone.
		if (TryParseImageTrailer(data, out var trailer, out var fileName))
		{
			_Dispatcher.ScanChild(config, report, path, fileName, new MemoryStream(trailer));
		}
	}

	public Stream Clean(Config config, CleaningReportBuilder report, ResourceNode path, Stream source)
	{
		if (source.CanSeek)
			source.Position = 0;

		var data = source.ReadFully();

		// A throwaway scan shows which entries exist before deciding how to clean; its issues are
		// copied into the cleaning report.
		var sniffReport = new ScanReportBuilder();

		_ImageCleaner.Scan(config, sniffReport, path, new MemoryStream(data));

		var sniff = sniffReport.BuildReport();

		foreach (var issue in sniff.Issues)
		{
			report.Add(issue.Resource, issue.Issue);
		}

		// True when any found entry has a policy action other than Preserve; an empty scan gives
		// false.
		var hasMetadata = sniff.Entries.Any(e => config.Policy.GetAction(path, e.Entry.Kind) is not CleaningAction.Preserve);
		var hasTrailer = TryParseImageTrailer(data, out var trailer, out var fileName);

		if (!hasMetadata)
		{
			foreach (var scan in sniff.Entries)
			{
				report.Add(path, scan.Entry, new CleaningAction.Preserve());
			}

			// Nothing to remove and no embedded image, so the original bytes come back unchanged.
			if (!hasTrailer)
				return new MemoryStream(data);

			// The child is cleaned under its own policy and spliced back in place of the old
			// embedded bytes, keeping the BMP headers.
			using var cleaned = _Dispatcher.CleanChild(config, report, path, fileName, new MemoryStream(trailer));
			return ReplaceTrailer(data, cleaned.ReadFully());
		}

		// With an embedded image, ImageSharp decodes the JPEG or PNG bytes themselves, so the
		// output is that image re-encoded as a plain bitmap rather than the original container.
		var source_image = hasTrailer ? new MemoryStream(trailer) : new MemoryStream(data);

		var result = new MemoryStream();

		using (var image = ImageSharpImage.Load(source_image))
		{
			// Re-encoding with SkipMetadata writes the pixels without any metadata.
			ImageSharpImageExtensions.SaveAsBmp(
				image,
				result,
				new BmpEncoder
				{
					SkipMetadata = true,
				});
		}

		// Rewinds so the caller reads the encoded bitmap from its first byte.
		result.Position = 0;

		// Every metadata entry the sniff reported is stripped by the re-encode
		// above. Report each of them as removed so the cleaning report lists
		// what was taken away.
		var preserved = new HashSet<MetadataKind>();
		var replaced = new HashSet<MetadataKind>();
		foreach (var scan in sniff.Entries)
		{
			report.Add(path, scan.Entry, new CleaningAction.Remove());

			// Kinds whose policy asked for Preserve or StringReplace are gathered so that one
			// LimitedPolicySupport issue per action names them all.
			switch (config.Policy.GetAction(path, scan.Entry.Kind))
			{
				case CleaningAction.Preserve:
					preserved.Add(scan.Entry.Kind);
					continue;
				case CleaningAction.StringReplace:
					replaced.Add(scan.Entry.Kind);
					break;
			}
		}

		if (preserved.Count > 0)
		{
			report.Add(path, new Issue.LimitedPolicySupport(CleaningActionKind.Preserve, preserved));
		}

		if (replaced.Count > 0)
		{
			report.Add(path, new Issue.LimitedPolicySupport(CleaningActionKind.StringReplace, replaced));
		}

		if (!hasTrailer)
			return result;

		// The embedded image is only scanned here because its bytes are not carried into result;
		// its entries are reported like the outer ones, but grouped by the child resource they
		// came from.
		var scanReportBuilder = new ScanReportBuilder();

		_Dispatcher.ScanChild(config, scanReportBuilder, path, fileName, new MemoryStream(trailer));

		var scanReport = scanReportBuilder.BuildReport();

		foreach (var issue in scanReport.Issues)
		{
			report.Add(issue.Resource, issue.Issue);
		}

		// Keyed by resource so each nested resource gets its own LimitedPolicySupport issues.
		var preservedBy = new Dictionary<ResourcePath, HashSet<MetadataKind>>();
		var replacedBy = new Dictionary<ResourcePath, HashSet<MetadataKind>>();
		foreach (var scan in scanReport.Entries)
		{
			report.Add(scan.Resource, scan.Entry, new CleaningAction.Remove());

			switch (config.Policy.GetAction(scan.Resource, scan.Entry.Kind))
			{
				case CleaningAction.Preserve:
					if (!preservedBy.TryGetValue(scan.Resource, out var preservedSet))
						preservedBy[scan.Resource] = preservedSet = new HashSet<MetadataKind>();
					preservedSet.Add(scan.Entry.Kind);
					continue;
				case CleaningAction.StringReplace:
					if (!replacedBy.TryGetValue(scan.Resource, out var replacedSet))
						replacedBy[scan.Resource] = replacedSet = new HashSet<MetadataKind>();
					replacedSet.Add(scan.Entry.Kind);
					break;
			}
		}

		foreach (var kv in preservedBy)
			report.Add(kv.Key, new Issue.LimitedPolicySupport(CleaningActionKind.Preserve, kv.Value));

		foreach (var kv in replacedBy)
			report.Add(kv.Key, new Issue.LimitedPolicySupport(CleaningActionKind.StringReplace, kv.Value));

		return result;
	}

	/// <summary>
	/// Checks, in order: the BM signature and minimum length, the DIB header size, compression 4 or
	/// 5, a positive image size, an image offset past the headers, an image ending inside the
	/// array, and the leading signature bytes. Any failure returns false with an empty trailer and
	/// the name embedded.bin. Example: offset 138, DIB size 124, compression 5, image size 1000 in
	/// a 1200-byte array passes if the bytes at 138 match PngMagic.
	/// </summary>
	private static bool TryParseImageTrailer(byte[] bmp, out byte[] trailer, out FilePath fileName)
	{
		trailer = Array.Empty<byte>();
		fileName = (FilePath)"embedded.bin";

		const int fileHeaderLength = 14;
		const int imageOffsetLocation = 10;
		const int dibOffsetLocation = fileHeaderLength;
		const int minimumDibSize = 40;

		if (bmp.Length < fileHeaderLength + minimumDibSize || bmp[0] != 'B' || bmp[1] != 'M')
		{
			return false;
		}

		var imageOffset = BinaryPrimitives.ReadInt32LittleEndian(bmp.AsSpan(imageOffsetLocation));
		var dibSize = BinaryPrimitives.ReadInt32LittleEndian(bmp.AsSpan(dibOffsetLocation));
		// The long cast keeps the sum from wrapping when dibSize is near int.MaxValue.
		if (dibSize < minimumDibSize || (long) fileHeaderLength + dibSize > bmp.Length)
		{
			return false;
		}

		const int biCompressionLocation = 16;
		var compression = BinaryPrimitives.ReadInt32LittleEndian(bmp.AsSpan(dibOffsetLocation + biCompressionLocation));
		if (compression != 4 && compression != 5)
		{
			return false;
		}

		const int biImageSizeLocation = 20;
		var imageLength = BinaryPrimitives.ReadInt32LittleEndian(bmp.AsSpan(dibOffsetLocation + biImageSizeLocation));
		if (imageLength <= 0)
		{
			return false;
		}

		// Stops the embedded data from overlapping the file and DIB headers.
		if (imageOffset < fileHeaderLength + dibSize)
		{
			return false;
		}

		if ((long) imageOffset + imageLength > bmp.Length)
		{
			return false;
		}

		// Compression 4 is compared with JpegMagic and 5 with PngMagic; the length check keeps the
		// loop inside the image.
		var signature = compression == 4 ? JpegMagic : PngMagic;
		if (imageLength < signature.Length)
		{
			return false;
		}

		for (var i = 0; i < signature.Length; i++)
		{
			if (bmp[imageOffset + i] != signature[i])
			{
				return false;
			}
		}

		trailer = new byte[imageLength];
		Buffer.BlockCopy(bmp, imageOffset, trailer, 0, imageLength);
		fileName = (FilePath)(compression == 4 ? "embedded.jpg" : "embedded.png");
		return true;
	}

	/// <summary>
	/// Builds the original bytes up to the image offset, then the cleaned image, then whatever
	/// followed the old image, and patches the file size and image size fields. It relies on
	/// offsets TryParseImageTrailer has already validated. Example: offset 138, old image 1000,
	/// array 1200 gives trailerEnd 1138 and oldTail 62; an 800-byte cleaned image gives newSize
	/// 1000.
	/// </summary>
	private static MemoryStream ReplaceTrailer(byte[] bmp, byte[] cleanedImage)
	{
		const int fileSizeLocation = 2;
		const int imageOffsetLocation = 10;
		const int dibOffsetLocation = 14;
		const int imageLengthLocation = 34;
		
		var imageOffset = BinaryPrimitives.ReadInt32LittleEndian(bmp.AsSpan(imageOffsetLocation));
		// Despite its name this holds the image size field, the length of the old embedded image.
		var trailerOffset = BinaryPrimitives.ReadInt32LittleEndian(bmp.AsSpan(imageLengthLocation));
		var trailerEnd = imageOffset + trailerOffset;
		var oldTail = bmp.Length - trailerEnd;

		var newSize = imageOffset + cleanedImage.Length + oldTail;
		var result = new byte[newSize];
		Buffer.BlockCopy(bmp, 0, result, 0, imageOffset);
		Buffer.BlockCopy(cleanedImage, 0, result, imageOffset, cleanedImage.Length);
		if (oldTail > 0)
		{
			Buffer.BlockCopy(bmp, trailerEnd, result, imageOffset + cleanedImage.Length, oldTail);
		}

		BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(fileSizeLocation), newSize);

		BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(imageLengthLocation), cleanedImage.Length);

		// Only DIB headers of at least 124 bytes carry the profile offset at byte 112, counted
		// from the DIB header start. A profile lying after the old image moves by the size change:
		// with trailerEnd 1138, offset 1150 shifts by 800 - 1000 to 950.
		if (BinaryPrimitives.ReadInt32LittleEndian(bmp.AsSpan(dibOffsetLocation)) >= 124)
		{
			const int bV5ProfileOffsetLocation = dibOffsetLocation + 112;
			var profileOffset = BinaryPrimitives.ReadInt32LittleEndian(bmp.AsSpan(bV5ProfileOffsetLocation));
			if (dibOffsetLocation + profileOffset >= trailerEnd)
			{
				BinaryPrimitives.WriteInt32LittleEndian(
					result.AsSpan(bV5ProfileOffsetLocation), 
					profileOffset + (cleanedImage.Length - trailerOffset));
			}
		}

		return new MemoryStream(result);
	}
}
