/*
 * Uploads one exported file to iManage and marks it as related, then turns the service response
 * into an exporter result. Export passes the file's source and export name to the injected
 * service. A failure throws, a cancel returns a null status, and any other response reports
 * success. Before reporting success, it opens the uploaded document's web link if the user setting
 * asks for it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters {
	public class ImanageOutputWithRelatedExporter : IOutputExporter {
		private readonly IImanageService _imanageService;
		private readonly IImanageUserSettings _imanageUserSettings;

		public ImanageOutputWithRelatedExporter(IImanageService imanageService, IImanageUserSettings imanageUserSettings) {
			_imanageService = imanageService;
			_imanageUserSettings = imanageUserSettings;
		}

		public string Label => Culture.Export.Exporter_Imanage_Related_Label;

		public string RibbonLabel => Culture.Export.Exporter_Imanage_Related_RibbonLabel;

		public ExporterId Id => ExporterId.ImanageOutputWithRelatedExporter;

		/// <summary>
		/// A new list is built on each read, so a caller that changes it affects no other caller.
		/// </summary>
		public IList<string> SupportedExtensions => new List<string>() { "pdf", "docx", "xlsx", "pptx" };

		public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null) {
			Assert.That(files.Length == 1, Culture.Export.NextSteps_Config_ReportedChanges_Option_All);

			ExportTarget firstFile = files.First();
			ImanageResponse result = _imanageService.UploadFileAndMarkAsRelated(firstFile.Source, firstFile.ExportName);

			if (result is ImanageFailure failure) {
				throw new OutputExportException(failure.ErrorMessage);
			}

			// Cancel gives a null status rather than false, which keeps a user cancel apart from
			// both success and the thrown failure.
			if (result is ImanageCancel) {
				return new ExporterResult(null, Culture.Messages.Exporter_Imanage_Cancelled);
			}

			// Any other response also reaches the success result below; only this typed success
			// carries the HttpLink used to open the document.
			if (result is ImanageSuccess<ImanageSimplifiedDocument> success) {
				// Open the document if requested
				if (_imanageUserSettings.OpenDocumentAfterExport) {
					// UseShellExecute lets the shell open the link with its default handler
					// instead of trying to run it as an executable.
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
