using System.Collections.Generic;

using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Platform.Email
{
	/// <summary>
	///     An email to compose in the user's mail client: attachment files, a subject and an
	///     HTML body, recipients, and extra headers.
	/// </summary>
	/// <param name="Attachments">Files attached to the composed email.</param>
	/// <param name="Subject">Email subject line.</param>
	/// <param name="HtmlBody">Email body as HTML.</param>
	/// <param name="Recipients">Destination addresses for the To field.</param>
	/// <param name="Headers">Extra header/value pairs.</param>
	public sealed record EmailDraft(
		IReadOnlyList<ExportTarget> Attachments,
		string Subject,
		string HtmlBody,
		IReadOnlyList<string> Recipients,
		IReadOnlyDictionary<string, string> Headers);
}
