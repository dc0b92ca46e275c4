using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lornetec.CompareTool.Configuration;
using Lornetec.Culture;
using Lornetec.Licensing.Validation;
using Lornetec.Office.Outlook;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;

/// <summary>
/// Bundles the user's logs for support: either by writing them to a file they choose
/// (<see cref="SaveLogsLocally"/>) or by attaching them to a draft support email
/// (<see cref="CreateSupportEmail"/>, <see cref="EmailLogs"/>). The zipping itself is done
/// by <see cref="FilesZipper"/>.
/// </summary>
public class LogsExporter {
	private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LogsExporter));

	private readonly FilesZipper filesZipper;
	private readonly IDialogService dialogService;
	private readonly IOfflineLicenseValidator licenseValidator;
	private readonly IDesktopSettingsProvider desktopSettingsProvider;
	private readonly IDispatcherWrapper dispatcherWrapper;

	public LogsExporter(FilesZipper filesZipper,
		IDialogService dialogService,
		IOfflineLicenseValidator licenseValidator,
		IDesktopSettingsProvider desktopSettingsProvider,
		IDispatcherWrapper dispatcherWrapper) {
		this.filesZipper = filesZipper;
		this.dialogService = dialogService;
		this.licenseValidator = licenseValidator;
		this.desktopSettingsProvider = desktopSettingsProvider;
		this.dispatcherWrapper = dispatcherWrapper;
	}

	public void SaveLogsLocally() {
		dispatcherWrapper.Run(() => {
			using (SaveFileDialog saveFileDialog = new SaveFileDialog()) {
				saveFileDialog.Filter = Lornetec.Culture.Messages.LogsExporter_SaveDialog_Filter;
				saveFileDialog.FileName = LogsFileName;

				if (saveFileDialog.ShowDialog() != DialogResult.OK) {
					return;
				}

				// Zipping runs off the dispatcher thread so the UI stays responsive; only the
				// chosen path string is captured, which stays usable after the dialog is disposed.
				Task.Run(() => PrepareDownloadLogs(saveFileDialog.FileName));
			}
		});
	}

	/// <summary>
	/// Runs on a background task, so failures are logged and shown here instead of being lost as an
	/// unobserved task exception.
	/// </summary>
	private void PrepareDownloadLogs(string selectedFileName) {
		try {
			filesZipper.ZipLogs(selectedFileName);
		} catch (Exception ex) {
			string errorMessage = Lornetec.Culture.Messages.LogsExporter_Error_PrepareLogs;
			Log.Error(errorMessage, ex);
			dialogService.Error(errorMessage);
		}
	}

	/// <summary>
	/// A date-stamped, identifier-suffixed zip name.
	/// </summary>
	public string LogsFileName => $"lornetec-logs-{DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}-{GuidExtensions.Identifier(6)}.zip";

	/// <summary>
	/// Zips the logs into a temporary file named <see cref="LogsFileName"/>.
	/// </summary>
	public TempFile GetLogs() {
		// Each read of LogsFileName yields a fresh date and identifier, so the temp file gets its
		// own name on every call.
		TempFile tempZipFile = TempFileFactory.Default.FromFileName(LogsFileName);
		filesZipper.ZipLogs((string)tempZipFile.FilePath);
		return tempZipFile;
	}

	/// <summary>
	/// Opens a support email draft with the zipped logs attached.
	/// </summary>
	public void EmailLogs() {
		// The temp zip is disposed as soon as CreateSupportEmail returns, so the draft must have
		// taken its attachment before then; if Outlook fails, the file is still disposed before
		// the exception propagates.
		using (DisposableTempFile logs = GetLogs().AsDisposable()) {
			CreateSupportEmail(logs.FilePath);
		}
	}

	/// <summary>
	/// Composes the support email in Outlook, addressed to the admin's configured contact
	/// address or the default support address, and attaches the given files.
	/// The user reviews and sends the draft.
	/// </summary>
	public void CreateSupportEmail(params FilePath[] attachments) {
		// A null contact setting falls back to the default address; an empty string is not null
		// and is used as given.
		string to = desktopSettingsProvider.CustomErrorContactInfoSetting ?? "support@vendor.example";
		string subject = Lornetec.Culture.Messages.LogsExporter_Email_Subject;

		string body = ResolveSupportEmailBody();

		try {
			OutlookApplication
				.GetOrCreate()
				.CreateEmailWithAttachments(attachments, subject, body, to, false);
		} catch (OutlookException ex) {
			Log.Error(Lornetec.Culture.Messages.LogsExporter_Info_UnableToOpenOutlook, ex);
			dialogService.Info(Lornetec.Culture.Messages.LogsExporter_Info_UnableToOpenOutlook, typeof(CustomControls.Dialog.ComparisonErrorDialogViewModel));
			// Rethrown after the user is informed, so callers still see the failure and EmailLogs
			// still disposes its temp file.
			throw;
		}
	}

	/// <summary>
	/// The admin's custom support message wins outright when set; otherwise the templated
	/// support draft with the customer name taken from the current license.
	/// </summary>
	private string ResolveSupportEmailBody() {
		string customMessage = desktopSettingsProvider.CustomEmailSupportMessage;
		// Whitespace-only custom messages count as unset and fall through to the template.
		if (!string.IsNullOrWhiteSpace(customMessage)) {
			return customMessage;
		}

		// Validating the license is done only when the template is needed; a null customer name
		// leaves the placeholder replaced with an empty string.
		return Resources.LornetecSupportEmailTemplate
			.Replace("{{USERNAME}}", licenseValidator.Validate().CustomerName ?? string.Empty);
	}
}
