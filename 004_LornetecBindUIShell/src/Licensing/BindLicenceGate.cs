using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Bind.UI.Shell.Licensing;

/// <summary>
/// Refuses a query the computer is not licensed for.
/// </summary>
/// <remarks>
/// The queries in <see cref="Open"/> are always let through. Any other query waits for the licence check made at
/// start, and if the computer is not licensed, a renewal is asked for once before the query is refused with
/// <see cref="Refusal"/>.
/// </remarks>
public sealed class BindLicenceGate
{
    /// <summary>The word reported when a query is refused.</summary>
    public const string Refusal = "notLicensed";

    /// <summary>
    /// How long a query can wait for the licence check or a renewal.
    /// </summary>
    /// <remarks>Internal, and settable, so that a test can wait less.</remarks>
    internal static TimeSpan Wait { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The queries the gate always lets through.
    /// </summary>
    public static IReadOnlySet<string> Open { get; } = new HashSet<string>
    {
        "settings.get", "settings.set", "matter.save", "matter.saveAs", "matter.close",
    };

    private IBindLicence _licence;

    /// <summary>Makes a gate over a licence.</summary>
    public BindLicenceGate(IBindLicence licence) => _licence = licence;

    /// <summary>
    /// Tells whether <paramref name="query"/> is allowed to be answered, waiting out the licence check at start.
    /// </summary>
    public async Task<bool> AllowsAsync(string query, CancellationToken cancellationToken)
    {
        // Open queries return before any waiting, so settings and saving a matter still work while
        // the check at start runs or when the computer is unlicensed.
        if (Open.Contains(query)) return true;
        try
        {
            // A timeout throws TimeoutException, which is caught below. A cancellation is not
            // caught, so it reaches the caller.
            await _licence.Started.WaitAsync(Wait, cancellationToken).ConfigureAwait(false);
            var status = _licence.Status;
            // A valid licence answers at once, without asking for a renewal.
            if (status.Licensed) return true;

            // A licence that is not valid is renewed once before the query is refused.
            return (await _licence.RenewBeforeRefusingAsync().WaitAsync(Wait, cancellationToken).ConfigureAwait(false)).Licensed;
        }
        catch (TimeoutException)
        {
            // The check did not finish in time, so the licence is answered as it reads now.
            return _licence.Status.Licensed;
        }
    }
}
