/*
 * Uploads one exported file to iManage as a new version of a document, then turns the service
 * response into an exporter result. Only the file's source path goes to the service; the
 * related-document exporter also passes an export name. A failure throws, a cancel returns a null
 * status, and anything else reports success, first opening the document's web link when the user
 * setting asks.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters {
	public class ImanageVersionOutputExporter : IOutputExporter {
		private readonly IImanageService _imanageService;
		private readonly IImanageUserSettings _imanageUserSettings;

		public ImanageVersionOutputExporter(IImanageService imanageService, IImanageUserSettings imanageUserSettings) {
			_imanageService = imanageService;
			_imanageUserSettings = imanageUserSettings;
		}

		public string Label => Culture.Export.Exporter_Imanage_Version_Label;

		public string RibbonLabel => Culture.Export.Exporter_Imanage_Version_RibbonLabel;

		/// <summary>
		/// Reports the general iManage exporter id, not a version-specific one.
		/// </summary>
		public ExporterId Id => ExporterId.ImanageOutputExporter;

		public IList<string> SupportedExtensions => new List<string>() { "pdf", "docx", "xlsx", "pptx" };

		public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null) {
			Assert.That(files.Length == 1, Culture.Messages.Error_SingleFileExporter);

			ImanageResponse response = _imanageService.UploadFileVersion(files.First().Source);
			if (response is ImanageFailure failure) {
				throw new OutputExportException(failure.ErrorMessage);
			}

			if (response is ImanageCancel) {
				return new ExporterResult(null, Culture.Messages.Exporter_Imanage_Cancelled);
			}

			// Only a success carrying a simplified document can open a link; other responses that
			// are neither failure nor cancel still end as success.
			if (response is ImanageSuccess<ImanageSimplifiedDocument> success) {
				// Open the document if requested
				if (_imanageUserSettings.OpenDocumentAfterExport) {
					// UseShellExecute is needed for a URL to open in its default handler.
					new Process() {
						StartInfo = new ProcessStartInfo {
							FileName = success.Result.HttpLink,
							UseShellExecute = true,
						}
					}.Start();
				}
			}

			return new ExporterResult(true, Culture.Messages.Exporter_Imanage_Success);
		}

		public bool SupportsMultiple => false;

		public bool IsIntegrationExporter => true;

		public string ActionLabel => Culture.Shared.Upload;

		public int FilePathMaxCharacterLimit => ImanageConstants.FilenameCharacterLimit;
	}
}
