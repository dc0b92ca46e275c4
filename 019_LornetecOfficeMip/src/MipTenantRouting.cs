using Lornetec.Identity;
namespace Lornetec.Office.Mip;

/// <summary>
/// One leg of the cross-tenant acquisition ladder: which cached account to acquire against and which tenant claims it.
/// </summary>
/// <param name="AccountHomeId">
/// The cached account's HomeAccountId, or <see langword="null"/> for the picker pass. The picker pass uses a NULL
/// engine account, so the native broker resolves the account itself.
/// </param>
/// <param name="TenantId">The tenant to set on the profile SETTINGS (MIP's AzureActiveDirectoryTenantId option), or
/// <see langword="null"/> to leave it unset.</param>
internal sealed record TenantAttempt(string? AccountHomeId, string? TenantId)
{
    /// <summary>
    /// A null home id is the only thing that marks the picker pass, so no real account may be
    /// planned with a null id.
    /// </summary>
    public bool IsPicker => AccountHomeId == null;
}

/// <summary>
/// Pure planning for the cross-tenant acquisition ladder — no I/O, no engine — so it can be pinned
/// exhaustively in unit tests.
/// </summary>
internal static class MipTenantRouting
{
    /// <summary>
    /// Whether a failure that a different SIGNED-IN ACCOUNT could plausibly fix should move the ladder to the next
    /// account. Every other failure reason is tenant-independent and stays terminal.
    /// </summary>
    public static bool AnotherAccountMayFix(AuthFailureReason reason) =>
        reason is AuthFailureReason.Unknown or AuthFailureReason.AccountNotInTenant;

    /// <summary>
    /// Plans the ladder: one attempt per candidate account against the file's tenant, then the picker pass if
    /// allowed. Planning only; it never executes auth or open work.
    /// </summary>
    public static IReadOnlyList<TenantAttempt> PlanAttempts(IEnumerable<AccountInfo> accounts, string? fileTenantId,
                                                      string? excludeHomeId, bool allowPicker)
    {
        // Every attempt, including the picker pass, carries the same tenant, which may be null.
        string? tenant = fileTenantId;

        List<TenantAttempt> attempts = OrderCandidates(accounts, tenant, excludeHomeId)
            .Select(account => new TenantAttempt(account.HomeAccountId, tenant)).ToList();

        // When the picker pass is allowed it always comes last, after every cached account.
        return allowPicker ? [
            .. attempts,
            new TenantAttempt(AccountHomeId: null, tenant), // the picker pass itself
        ] : attempts;
    }

    /// <summary>
    /// Cached accounts in the order the ladder should try them: accounts whose home tenant is the document's tenant
    /// first, then the rest. Consumer MSAs, accounts without a home id and the excluded account are filtered out.
    /// Records only — never engine-touching.
    /// </summary>
    public static IReadOnlyList<AccountInfo> OrderCandidates(IEnumerable<AccountInfo> accounts, string? fileTenantId,
                                                       string? excludeHomeId)
    {
        // OrderBy is a stable sort, so within the home-tenant group and within the rest, accounts
        // keep the order they came in. Home ids are excluded by exact, case-sensitive comparison.
        return accounts
            .Where(account => !string.IsNullOrWhiteSpace(account.HomeAccountId)
                              && !string.Equals(account.HomeAccountId, excludeHomeId, StringComparison.Ordinal)
                              && !AuthCoordinator.IsConsumerMsa(account))
            .OrderBy(account => IsHomeTenant(account, fileTenantId) ? 0 : 1)
            .ToList();
    }

    /// <summary>
    /// Tenant ids match ignoring case. A null tenantId matches only an account whose HomeTenantId
    /// is also null.
    /// </summary>
    public static bool IsHomeTenant(AccountInfo account, string? tenantId) =>
        string.Equals(account.HomeTenantId, tenantId, StringComparison.OrdinalIgnoreCase);
}
