namespace Lornetec.Identity;

/// <summary>
/// Threads interactive-parent and claims-challenge information through the
/// token-acquisition call graph without coupling it to a particular framework's
/// window or host types.
/// </summary>
public sealed record IdentityAuthContext
{
    /// <summary>
    /// Handle of the host window the broker dialog should parent to.
    /// </summary>
    public required nint ParentWindowHandle { get; init; }

    /// <summary>
    /// Whether the broker is allowed to show UI at all on this acquisition.
    /// </summary>
    public required bool AllowInteractive { get; init; }

    /// <summary>
    /// MSAL-format claims challenge (the verbatim <c>claims="..."</c> value from
    /// a WWW-Authenticate header) used when a re-auth is triggered.
    /// <see langword="null"/> for the standard path.
    /// </summary>
    public string? ClaimsChallenge { get; init; }

    /// <summary>
    /// MSAL homeAccountId of the account that silent acquisition should pin to.
    /// <see langword="null"/> means no pin.
    /// </summary>
    public string? PreferredAccountHomeId { get; init; }

    /// <summary>
    /// Tenant ID to use for the acquisition.
    /// </summary>
    public string? TenantId { get; init; }

    /// <summary>
    /// Force-prompt the account picker during interactive acquisition even
    /// when MSAL would otherwise default to the previously chosen account.
    /// </summary>
    public bool ForceAccountPicker { get; init; }

    /// <summary>
    /// <see langword="true"/> when this acquisition was triggered by an
    /// explicit user action (sign-in click, account picker switch, etc.).
    /// Default <see langword="false"/>.
    /// </summary>
    public bool UserInitiated { get; init; }

    /// <summary>
    /// Factory for acquisitions with no prompt allowed. UserInitiated stays false and
    /// ClaimsChallenge, PreferredAccountHomeId and TenantId stay null, so callers needing a pin or
    /// tenant must set them with a with-expression.
    /// </summary>
    public static IdentityAuthContext Background(nint foreground)
    {
        // ParentWindowHandle is required even though no dialog may appear; the handle is passed
        // through as given.
        return new IdentityAuthContext { ParentWindowHandle = foreground, AllowInteractive = false };
    }

    /// <summary>
    /// Factory for an explicit user action: prompting is allowed and the call is marked
    /// user-initiated. ForceAccountPicker stays false, so any account-picker switch must set it
    /// separately.
    /// </summary>
    public static IdentityAuthContext Interactive(nint parent)
    {
        return new IdentityAuthContext
        {
            ParentWindowHandle = parent,
            AllowInteractive = true,
            UserInitiated = true
        };
    }
}
