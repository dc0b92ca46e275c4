/*
 * Provides the identity-layer building blocks: a parser that pulls a tenant segment out of an
 * authority URL, immutable records for sign-in results, accounts and account-validity checks, and
 * app-settings readers for the client ID and cloud instance. The settings readers query
 * ConfigurationManager on every call rather than caching, so edits to the loaded configuration
 * show up on the next call.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text.Json;
using System.Security.Claims;

#nullable enable

namespace Lornetec.Identity
{
    /// <summary>
    /// Identifies the target Entra tenant via the standard AAD authority URL
    /// path segment. When the path segment is a specific tenant identifier,
    /// the user has already resolved which tenant they want to target; when
    /// it's one of the multi-tenant sentinel values (organizations, common,
    /// consumers), no tenant is returned.
    /// </summary>
    public static class AuthorityTenant
    {
        public const string Organizations = "organizations";
        public const string Common        = "common";
        public const string Consumers     = "consumers";

        /// <summary>
        /// Returns null for blank input, non-absolute URIs, an empty path or a sentinel; otherwise
        /// it returns the first path segment as written, so a path of /mytenant/v2.0 yields
        /// "mytenant".
        /// </summary>
        public static string? Parse(string? authority)
        {
            if (string.IsNullOrWhiteSpace(authority)) return null;
            // Trimming first lets surrounding whitespace through, and a relative string fails
            // TryCreate and yields null.
            if (!Uri.TryCreate(authority.Trim(), UriKind.Absolute, out Uri? u)) return null;
            // RemoveEmptyEntries skips the leading slash and any doubled slashes, so a root path
            // "/" yields no segments and ends as null.
            string? segment = u.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries) is { Length: >= 1 } s ? s[0] : null;
            if (segment is null) return null;
            // Comparisons ignore case, so "Common" or "ORGANIZATIONS" are also treated as
            // multi-tenant.
            if (segment.Equals(Common,        StringComparison.OrdinalIgnoreCase)) return null;
            if (segment.Equals(Organizations, StringComparison.OrdinalIgnoreCase)) return null;
            if (segment.Equals(Consumers,     StringComparison.OrdinalIgnoreCase)) return null;
            return segment;
        }
    }

    public sealed record AuthResult(
        string AccessToken,
        string TenantId,
        string? Username,
        string HomeAccountId,
        string HomeTenantId,
        DateTimeOffset ExpiresOn,
        IReadOnlyList<string>? Roles = null);

    public sealed record AccountInfo(string? Username, string TenantId, string HomeAccountId, string HomeTenantId);

    public sealed record AccountValidity(
        string HomeAccountId,
        AccountValidityStatus Status,
        DateTimeOffset CheckedAtUtc,
        string? FailureReason = null)
    {
        /// <summary>
        /// True only for the Valid status; every other status reads as not valid.
        /// </summary>
        public bool IsValid => Status == AccountValidityStatus.Valid;
    }

    public static class LornetecAppRegistration
    {
        public const string ClientIdSettingName = "AzureApplicationClientId";

        /// <summary>
        /// Yields null when the setting is absent, so callers must handle a missing client ID.
        /// </summary>
        public static string? ReadClientId() => ConfigurationManager.AppSettings[ClientIdSettingName];
    }

    public static class AzureCloudConfig
    {
        public const string CloudInstanceSettingName = "AzureCloudInstance";

        public static AzureCloudInstance ResolveCloudInstance()
        {
            // Lowercasing makes matching case-insensitive, so "USGov" maps to AzureUsGovernment,
            // while a missing setting or an unrecognized value such as "gov" falls through to
            // AzurePublic.
            return ConfigurationManager.AppSettings[CloudInstanceSettingName]?.ToLowerInvariant() switch
            {
                "usgov" or "azureusgovernment" => AzureCloudInstance.AzureUsGovernment,
                "china" or "azurechina" => AzureCloudInstance.AzureChina,
                "germany" or "azuregermany" => AzureCloudInstance.AzureGermany,
                _ => AzureCloudInstance.AzurePublic,
            };
        }
    }

    public sealed class AccountsChangedEventArgs : EventArgs
    {
        public AccountsChangedEventArgs(IReadOnlyList<AccountInfo> accounts) => Accounts = accounts;

        public IReadOnlyList<AccountInfo> Accounts { get; }
    }
}
