using System.Threading.Tasks;

namespace Lornetec.Platform.Email
{
	/// <summary>
	///     Platform email composition service: hands an email — attachment files
	///     plus subject, HTML body, recipients, and headers — to the user's mail
	///     client as a composed draft.
	/// </summary>
	public interface IEmailExporter
	{
		/// <summary>
		///     Composes an email in the user's mail client.
		/// </summary>
		/// <returns>
		///     <c>EmailExportSummary.Composed</c> when the draft was composed;
		///     otherwise <c>Success=false</c> with the failure reason.
		/// </returns>
		Task<EmailExportSummary> ComposeAsync(EmailDraft draft);
	}
}
