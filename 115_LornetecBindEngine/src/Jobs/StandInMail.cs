/*
 * Records each email draft in an in-memory list instead of exporting it, always reporting it as
 * composed.
 */
using Lornetec.Platform.Email;

namespace Lornetec.Bind.Engine.Jobs;

public sealed class StandInMail : IEmailExporter
{
    public List<EmailDraft> Drafts { get; } = [];

    public Task<EmailExportSummary> ComposeAsync(EmailDraft draft)
    {
        lock (Drafts) Drafts.Add(draft);
        return Task.FromResult(EmailExportSummary.Composed);
    }
}
