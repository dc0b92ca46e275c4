using Lornetec.Office.Mip;
using static Lornetec.Sweeper.Engine.Reports.Issue;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI.Mip;

/// <summary>
/// What the MIP gate decided for one incoming file, before any engine <c>clean</c> call. This union is the single
/// answer the UI controller acts on.
/// </summary>
public abstract record MipGateOutcome
{
    /// Plain, unprotected — hand the <i>original</i> path straight to the engine.
    /// Evidence: an opaque breadcrumb for support logs only; UI copy must come from its own table, never this string.
    public sealed record NotProtected(string Evidence, bool SniffCompleted = true) : MipGateOutcome;

    /// Decrypted — hand <see cref="Plaintext"/> to the engine; <see cref="Owner"/> keeps the plaintext alive while
    /// the engine works; <see cref="Protection"/> describes the protection the input carried.
    /// <see cref="DecryptedAs"/> names the key material the clean relied on, or is null.
    public sealed record Decrypted(FilePath Plaintext,
                                   TempFile Owner,
                                   MipProtectionInfo Protection,
                                   string? DecryptedAs = null) : MipGateOutcome;

    /// Blocked — the clean must not proceed; <see cref="Issue"/> is the issue to report.
    public sealed record Blocked(Failure Issue) : MipGateOutcome;
}
