namespace Lornetec.Identity;


/// <summary>
/// Outcome of an account validity probe.
/// </summary>
public enum AccountValidityStatus
{
    /// <summary>Silent tenant-scoped acquire succeeded; account is still authoritative.</summary>
    Valid,

    /// <summary>Explicit MsalUiRequiredException returned; consumer should redirect to sign-in.</summary>
    Invalid,

    /// <summary>Validity could not be determined (for example a transient failure other
    /// than UiRequired).</summary>
    Unknown,
}

/// <summary>
/// Coarse-grained failure category. The UI maps each category to a user-visible
/// message; the underlying exception carries specifics.
/// </summary>
public enum AuthFailureReason
{
    /// <summary>No cached account; caller should prompt sign-in.</summary>
    NoCachedAccount,

    /// <summary>The consumer-supplied interactive sign-in implementation returned null
    /// without throwing.</summary>
    InteractiveFailed,

    /// <summary>Broker path unavailable.</summary>
    BrokerUnavailable,

    /// <summary>Network I/O failure (transient — retry-eligible).</summary>
    NetworkError,

    /// <summary>Conditional-access claims challenge surfaced from MSAL/Entra.</summary>
    ClaimsChallengeRequired,

    /// <summary>Consumer/Live MSA account rejected by a coordinator profile.</summary>
    ConsumerMsaNotSupported,

    /// <summary>Tenant admin has not granted consent for the requested scope set.</summary>
    ConsentRequired,

    /// <summary>The account is not in the required tenant.</summary>
    AccountNotInTenant,

    /// <summary>Other failure without a recognized cause.</summary>
    Unknown,
}
