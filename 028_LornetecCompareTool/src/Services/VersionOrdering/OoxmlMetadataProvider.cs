/*
 * Opens an input file's path as a zip archive, reads its docProps/core.xml part, and turns the
 * created and modified dates and the revision number into a DocumentMetadata. Results are cached
 * under a key built from the full path, length and last write time, so an edited file gets a new
 * entry. Any failure along the way yields null.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using Lornetec.Dms.InputFile;
using log4net;

namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// Reads Dublin Core core-properties (created / modified / revision) from the docProps part inside
/// OOXML containers, caching the result by file path, size and last write time.
/// </summary>
public sealed class OoxmlMetadataProvider : IDocumentMetadataProvider
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(OoxmlMetadataProvider));

	private static readonly XNamespace Core = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
	private static readonly XNamespace DcTerms = "http://purl.org/dc/terms/";

	/// <summary>
	/// Null results are stored too, so an unreadable file is not reopened until its key changes.
	/// </summary>
	private readonly ConcurrentDictionary<string, DocumentMetadata> _cache = new(StringComparer.Ordinal);

	public DocumentMetadata? TryRead(IInputFile? file)
	{
		var path = file?.ResourcePath;
		if (string.IsNullOrWhiteSpace(path))
		{
			return null;
		}

		FileInfo info;
		try
		{
			info = new FileInfo(path!);
			if (!info.Exists)
			{
				return null;
			}
		}
		catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
		{
			return null;
		}

		// For example, "C:\a.docx|2048|638000000000000000"; a change to the size or timestamp
		// produces a different key.
		var key = string.Create(CultureInfo.InvariantCulture, $"{info.FullName}|{info.Length}|{info.LastWriteTimeUtc.Ticks}");

		// The whole cache is dropped once it reaches 512 entries, which keeps memory bounded.
		if (_cache.Count >= 512)
		{
			_cache.Clear();
		}

		return _cache.GetOrAdd(key, _ => ReadCoreProperties(info));
	}

	private static DocumentMetadata? ReadCoreProperties(FileInfo fileInfo)
	{
		try
		{
			using var archive = ZipFile.OpenRead(fileInfo.FullName);

			var entry = archive.GetEntry("docProps/core.xml");
			// Parts larger than 1 MiB uncompressed are skipped before they are read.
			if (entry == null || entry.Length > 1024 * 1024)
			{
				return null;
			}

			using var partStream = entry.Open();
			using var reader = XmlReader.Create(partStream, new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Prohibit,
				MaxCharactersInDocument = 1024 * 1024,
			});

			var root = XDocument.Load(reader).Root;
			if (root == null)
			{
				return null;
			}

			var metadata = new DocumentMetadata(
				ParseDate(Value(root, DcTerms + "created")),
				ParseDate(Value(root, DcTerms + "modified")),
				ParseRevision(Value(root, Core + "revision")));

			return metadata.IsEmpty ? null : metadata;
		}
		catch (Exception e) when (e is IOException or InvalidDataException or UnauthorizedAccessException or XmlException)
		{
			Log.Debug($"No readable core properties in {fileInfo.Name}: {e.Message}");
			return null;
		}
	}

	private static string? Value(XElement root, XName name)
	{
		// Searches all descendants and takes the first match, so nesting depth does not matter.
		return root.Descendants(name).FirstOrDefault()?.Value;
	}

	private static DateTime? ParseDate(string? text)
	{
		// Text without an offset is read as UTC, and the result is normalised to UTC.
		return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var value) ? value : null;
	}

	private static int? ParseRevision(string? text)
	{
		// NumberStyles.None accepts digits only, so " 3" and "-3" fail. Zero is also rejected, so
		// "0" gives null.
		return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value) && value > 0 ? value : null;
	}
}
