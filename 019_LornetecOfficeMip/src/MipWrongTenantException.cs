using System;
using Lornetec.Identity;

namespace Lornetec.Office.Mip;

/// <summary>
/// Raised when a Purview-protected file lives in a different Entra tenant than the signed-in account.
/// </summary>
public sealed class MipWrongTenantException : MipException
{
    /// <summary>Constructs a wrong-tenant exception from the given inputs.</summary>
    /// <param name="fileTenantId">Entra tenant GUID that owns the file.</param>
    /// <param name="account">The signed-in account (for its username). Null if the caller has no account.</param>
    /// <param name="cause">Optional underlying exception from the MIP SDK.</param>
    /// <param name="consentFailure">Prior consent failure on the same file, if any.</param>
    internal static MipWrongTenantException For(
        string fileTenantId,
        AccountInfo account,
        Exception cause,
        MipConsentRequiredException consentFailure = null)
    {
        // Username and home-account id both come from the same account, so a null account leaves
        // both null and the message falls back to "your account". The consent failure is kept
        // alongside so callers can see both outcomes of one attempt.
        return new MipWrongTenantException(fileTenantId, account?.Username, cause)
        {
            SignedInAsHomeAccountId = account?.HomeAccountId,
            ConsentFailure = consentFailure,
        };
    }

    /// <summary>Constructs a wrong-tenant exception.</summary>
    /// <param name="fileTenantId">Entra tenant GUID that owns the file.</param>
    /// <param name="signedInAs">Username of the signed-in account (null if not known).</param>
    /// <param name="innerException">Optional underlying exception from the MIP SDK.</param>
    public MipWrongTenantException(
        string fileTenantId,
        string signedInAs,
        Exception innerException = null)
        : base($"This file is protected by Microsoft Purview from a tenant other than the one for {NullIfBlank(signedInAs) ?? "your account"}. "
               + "Sign in with a different Entra ID or Microsoft work account that belongs to that tenant, or ask "
               + "the file owner to share it with your current account in the correct tenant.", innerException)
    {
        // The raw signedInAs is stored even when blank; only the message text swaps a blank name
        // for "your account".
        FileTenantId = fileTenantId;
        SignedInAs = signedInAs;
    }

    /// <summary>Entra tenant GUID that owns the file.</summary>
    public string FileTenantId { get; }

    /// <summary>Username of the signed-in account (null if not available).</summary>
    public string SignedInAs { get; }

    /// <summary>Home-account id of the signed-in user, when known.</summary>
    internal string SignedInAsHomeAccountId { get; private init; }

    /// <summary>Set when the same call attempt also produced a consent failure.</summary>
    internal MipConsentRequiredException ConsentFailure { get; private init; }

    /// <summary>
    /// Treats whitespace-only names as missing, so a username like "  " never appears in the
    /// user-facing message.
    /// </summary>
    private static string NullIfBlank(string value)
    {
        return !string.IsNullOrWhiteSpace(value) ? value : null;
    }
}
