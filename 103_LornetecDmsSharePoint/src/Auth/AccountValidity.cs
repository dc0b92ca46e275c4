using System;

namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Represents the validity status of a cached account.
    /// </summary>
    public enum AccountValidityStatus
    {
        /// <summary>
        /// Token acquired successfully; account is valid.
        /// </summary>
        Valid,

        /// <summary>
        /// Acquisition failed for non-transient reasons; account is invalid and should be evicted.
        /// </summary>
        Invalid,

        /// <summary>
        /// Acquisition failed for transient reasons (network, timeout); account state unknown, keep the card.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Result of validating an account by attempting silent token acquisition.
    /// </summary>
    public sealed record AccountValidity(string HomeAccountId, AccountValidityStatus Status, DateTimeOffset CheckedAtUtc,
        string? FailureReason = null)
    {
        /// <summary>
        /// Indicates whether the account is valid.
        /// </summary>
        public bool IsValid => Status == AccountValidityStatus.Valid;
    }
}
