namespace Lornetec.Sweeper.UI.Mip;

using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Transport;

/// The result of an in-memory MIP unwrap: ready-to-read plaintext bytes
/// (possibly with a surfaced MIP issue), or a failure that stops the document — the byte-oriented
/// counterpart of <see cref="MipGateOutcome"/> (which writes plaintext to disk for the handle flow).
internal abstract record MipBytesOutcome
{
    /// Opened (or it was never protected). <see cref="MipWarning"/> is the non-blocking MIP snag (FailSoft) to
    /// surface as UI issue.
    public sealed record Readable(byte[] Bytes, IssueDto? MipWarning = null) : MipBytesOutcome
    {
        /// <summary>
        /// These kinds are raised by this layer for MIP itself, so they never count as failures of
        /// the decrypted plaintext.
        /// </summary>
        private static readonly HashSet<EIssueKind> SweeperOwned =
        [
            EIssueKind.MipAccessDenied, EIssueKind.MipSignInRequired, EIssueKind.MipConsentRequired,
        ];

        /// <seealso cref="MipGateOutcome.Decrypted.PlaintextFailures"/>
        public IReadOnlyList<EIssueKind> PlaintextFailures(IEnumerable<IssueDto> engineIssues) =>
            MipWarning is null
                ? []
                : engineIssues
                    .Where(i => i.IsRootIssue() && !SweeperOwned.Contains(i.Issue))
                    .Select(i => i.Issue)
                    .Distinct()
                    .ToList();

        /// <summary>
        /// Adds nothing when the file opened cleanly, so callers can call it unconditionally.
        /// </summary>
        public void AddWarningTo(List<IssueDto> issues)
        {
            // A null warning also means PlaintextFailures returns an empty list, whatever the
            // engine reported.
            if (MipWarning is not null)
            {
                issues.Add(MipWarning);
            }
        }
    }

    /// The document can't be read now; <seealso cref="Issues"/> is already shaped (blocking result).
    public sealed record Refused(IssueDto[] Issues) : MipBytesOutcome;
}
