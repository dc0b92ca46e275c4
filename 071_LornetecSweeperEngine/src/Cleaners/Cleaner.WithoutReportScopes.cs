/*
 * Routes each file to a format cleaner chosen by its extension and serves as the dispatcher that
 * nested cleaners call back into. CheckAccess, Scan and Clean look up the same table. For an
 * unknown extension they give, in turn, no issues, an UnsupportedFile issue unless the path is on
 * NoMetadataAllowlist, and an unchanged copy. Exceptions from a cleaner during Scan or Clean are
 * logged and reported as EngineFailure instead of propagating.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Sweeper.Engine.Cleaners
{
	internal sealed class Cleaner : IDispatchingCleaner
	{
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(Cleaner));

		private readonly Dictionary<FileExtension, ICleaner> _Converters;
		public IReadOnlyCollection<FileExtension> SupportedExtensions => _Converters.Keys;

		/// <summary>
		/// Cleaners get this instance so embedded content they find is dispatched back through the
		/// same table; one instance serves both extensions of each office format.
		/// </summary>
		public Cleaner(ImageCleaner imageCleaner)
		{
			var pdf = new PdfCleaner(this);
			var docx = new DocxCleaner(this);
			var xlsx = new XlsxCleaner(this);
			var pptx = new PptxCleaner(this);
			var zip = new ZipCleaner(this);
			var bmp = new BmpCleaner(imageCleaner, this);

			_Converters = new Dictionary<FileExtension, ICleaner>
			{
				[FileExtension.PDF] = pdf,

				[FileExtension.DOC] = docx,
				[FileExtension.DOCX] = docx,

				[FileExtension.XLS] = xlsx,
				[FileExtension.XLSX] = xlsx,

				[FileExtension.PPT] = pptx,
				[FileExtension.PPTX] = pptx,

				[FileExtension.ZIP] = zip,

				[FileExtension.JPEG] = imageCleaner,
				[FileExtension.PNG] = imageCleaner,
				[FileExtension.GIF] = imageCleaner,
				[FileExtension.TIFF] = imageCleaner,
				[FileExtension.TIFF_FAX] = imageCleaner,
				[FileExtension.WEBP] = imageCleaner,

				// Windows bitmap. A BMP can carry a JPEG or PNG as its pixel
				// data, so BMPs get a dedicated cleaner that wraps the
				// generic image one.
				[FileExtension.BMP] = bmp,
			};
		}

		public IEnumerable<IssueItem> CheckAccess(IPasswordResolver resolver, ResourceNode path, Stream source, FileExtension extension)
		{
			if (!_Converters.TryGetValue(extension, out var cleaner))
			{
				return Array.Empty<IssueItem>();
			}

			return cleaner.CheckAccess(resolver, path, source);
		}

		public void Scan(Config config, ScanReportBuilder report, ResourceNode path, Stream source, FileExtension extension)
		{
			if (!_Converters.TryGetValue(extension, out var cleaner))
			{
				if (NoMetadataAllowlist.IsAllowlisted(path))
				{
					return;
				}
				report.Add(path, new Issue.UnsupportedFile());
				return;
			}

			try
			{
				// The null entry goes in before the cleaner runs, so it is already recorded if
				// cleaner.Scan throws.
				report.Add(path, (MetadataEntry?)null);
				cleaner.Scan(config, report, path, source);
			}
			catch (Exception ex)
			{
				_Logger.Error(ex);
				report.Add(path, new Issue.EngineFailure(ex.Message));
			}
				
		}

		public Stream Clean(Config config, CleaningReportBuilder report, ResourceNode path, Stream source, FileExtension extension)
		{
			if (!_Converters.TryGetValue(extension, out var cleaner))
			{
				// Copied before the allowlist check, so the output is the input bytes whether or
				// not an issue is reported.
				var copy = source.ToMemoryStream();
				if (!NoMetadataAllowlist.IsAllowlisted(path))
				{
					report.Add(path, new Issue.UnsupportedFile());
				}
				return copy;
			}

			try
			{
				return cleaner.Clean(config, report, path, source);
			}
			catch (Exception ex)
			{
				_Logger.Error(ex);

				report.Add(path, new Issue.EngineFailure(ex.Message));

				// On failure the caller still gets the input bytes, read again from the start,
				// alongside the EngineFailure issue.
				source.Position = 0;
				return source.ToMemoryStream();
			}
		}
	}
}
