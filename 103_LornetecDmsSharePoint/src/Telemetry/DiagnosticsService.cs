/*
 * DumpAsJsonAsync first reads the current account, the account list and broker availability, plus
 * the sync roots and a counter snapshot. It then probes each account's validity in turn, each
 * under its own timeout. A probe that times out is recorded as Unknown rather than failing the
 * dump. Caller cancellation or any other exception ends the whole call. Two static helpers trim
 * sync roots and look up loaded library versions for the final object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.Identity;
using Newtonsoft.Json;

namespace Lornetec.Dms.SharePoint.Telemetry;

/// <summary>
/// Gathers and serialises diagnostic information for the in-product support /
/// "Copy diagnostic info" flow.
/// </summary>
public sealed class DiagnosticsService : IDiagnosticsService
{
    /// <summary>
    /// The timeout applies to each account's probe separately, so with three accounts whose probes
    /// all hang, the dump takes about 15 seconds.
    /// </summary>
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(5);

    private readonly IAuthCoordinator _auth;
    private readonly IOneDriveSyncRootCatalog _syncRoots;

    public DiagnosticsService(IAuthCoordinator auth, IOneDriveSyncRootCatalog syncRoots)
    {
        _auth = auth ?? throw new ArgumentNullException(nameof(auth));
        _syncRoots = syncRoots ?? throw new ArgumentNullException(nameof(syncRoots));
    }

    /// <summary>
    /// Returns a pretty-printed JSON string covering the diagnostic set.
    /// </summary>
    public async Task<string> DumpAsJsonAsync(CancellationToken ct)
    {
        // These calls run one after another with no guard, so an exception from any of them,
        // including cancellation through ct, escapes the method and no JSON is produced.
        var current = await _auth.GetCurrentAccountAsync(ct).ConfigureAwait(false);
        var accounts = await _auth.GetAccountsAsync(ct).ConfigureAwait(false);
        var brokerAvailable = await _auth.IsBrokerAvailableAsync(ct).ConfigureAwait(false);
        var syncRoots = _syncRoots.GetAll();
        var counters = SharePointCounters.Snapshot();

        var perAccount = new List<object>(accounts.Count);

        foreach (var acct in accounts)
        {
            // Stops between probes once the caller cancels, instead of starting a probe whose
            // linked token is already cancelled.
            ct.ThrowIfCancellationRequested();

            // The linked source fires on caller cancellation or after ProbeTimeout. It is disposed
            // at the end of each iteration, which also releases its timer.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
            linked.CancelAfter(ProbeTimeout);
            AccountValidity validity;

            try
            {
                validity = await _auth.CheckAccountValidityAsync(acct.HomeAccountId, linked.Token)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (linked.IsCancellationRequested && !ct.IsCancellationRequested)
            {
                // Reached only when the timeout fired and the caller did not cancel. A slow probe
                // therefore yields an Unknown entry stamped with the current time, while caller
                // cancellation still propagates.
                validity = new AccountValidity(
                    acct.HomeAccountId,
                    AccountValidityStatus.Unknown,
                    DateTimeOffset.UtcNow,
                    "Probe timeout");
            }

            perAccount.Add(new
            {
                username = acct.Username,
                tenant = acct.TenantId,
                homeAccountId = acct.HomeAccountId,
                status = validity.Status.ToString(),
                checkedAt = validity.CheckedAtUtc,
                failureReason = validity.FailureReason,
            });
        }

        // Property names become the JSON keys. A null current account serialises as null, and the
        // output includes usernames, tenants and home account IDs.
        var anonymous = new
        {
            generatedAt = DateTimeOffset.UtcNow,
            os = Environment.OSVersion.ToString(),
            osVersion = Environment.OSVersion.Version.ToString(),
            runtime = Environment.Version.ToString(),
            dotnetMainVersion = typeof(DiagnosticsService).Assembly.GetName().Version?.ToString() ?? "unknown",
            graphSdkVersion = GetAssemblyVersion("Microsoft.Graph"),
            identitySdkVersion = GetAssemblyVersion("Microsoft.Identity.Client"),
            brokerAvailable,
            currentUser = current is null ? null : new
            {
                username = current.Username,
                tenant = current.TenantId,
                homeAccountId = current.HomeAccountId,
            },
            accounts = perAccount,
            syncRoots = SyncRootsSanitiseForDiagnostics(syncRoots),
            counters,
        };

        return JsonConvert.SerializeObject(anonymous, Formatting.Indented);
    }

    /// <summary>
    /// Copies only the kind, the mount point and the absolute URL namespace of each root, so
    /// nothing else from a SyncRoot reaches the output.
    /// </summary>
    private static List<object> SyncRootsSanitiseForDiagnostics(
        IReadOnlyList<SyncRoot> syncRoots)
    {
        var list = new List<object>(syncRoots.Count);

        foreach (var r in syncRoots)
        {
            list.Add(new
            {
                kind = r.Kind.ToString(),
                mountPoint = r.MountPoint,
                urlNamespace = r.UrlNamespace.AbsoluteUri,
            });
        }

        return list;
    }

    /// <summary>
    /// Returns the version of the first loaded assembly whose simple name matches
    /// case-insensitively. It returns "not-loaded" when none matches, and "unknown" for a missing
    /// version or any exception while enumerating.
    /// </summary>
    private static string GetAssemblyVersion(string assemblyName)
    {
        try
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var asm in asms)
            {
                var name = asm.GetName();

                if (!string.Equals(name.Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                    continue;

                return name.Version?.ToString() ?? "unknown";
            }

            return "not-loaded";
        }
        catch
        {
            return "unknown";
        }
    }
}
