using System.Threading.Tasks;

namespace Lornetec.Platform.Email
{
	/// <summary>
	///     No-op exporter used when the platform has no email client.
	/// </summary>
	public sealed class NoOpEmailExporter : IEmailExporter
	{
		/// <summary>
		///     Always fails with <c>Email export is not available on this device.</c> and leaves the draft untouched.
		/// </summary>
		public Task<EmailExportSummary> ComposeAsync(EmailDraft draft) =>
			Task.FromResult(EmailExportSummary.Failure("Email export is not available on this device."));
	}
}
