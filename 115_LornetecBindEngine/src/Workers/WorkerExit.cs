using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Supervision;

namespace Lornetec.Bind.Engine.Workers
{
    /// <summary>
    /// The worker's exit machinery — reaps a dead or hung child and names for the
    /// operator <i>why</i> it died.
    ///
    /// Reaping is bounded: wait out a grace, then <see cref="KillQuietly"/> — never an
    /// indefinite block from a caller. <see cref="Describe"/> folds the exit code and
    /// its class into one clause (<c>memory-cap</c>, <c>signal-11</c>,
    /// <c>fail-fast</c>, <c>killed</c>, or the raw code), so a death is diagnosable
    /// from the log alone.
    ///
    /// Separate values on purpose: <see cref="WorkerExit.StartupFailed"/> is the
    /// worker's <i>own</i> startup error exit (20), and must never be confused with
    /// the supervision sentinel (-1).
    /// </summary>
    internal static partial class WorkerExit
    {
        public const int StartupFailed = 20;

        /// <summary>
        /// How long a Draining worker is judged to be cleaning its final exports up
        /// before it is reaped.
        /// </summary>
        internal static readonly TimeSpan DyingGrace = TimeSpan.FromSeconds(10);

        /// <summary>The exit code with its class, as <c>exit N (class)</c>.</summary>
        public static string Describe(int exitCode) =>
            $"exit {exitCode} ({Classify(exitCode)})";

        /// <summary>
        /// The last <c>(exit …)</c> clause of an error-register row, or <c>null</c>
        /// when the row names no class — a message without one, or no row at all.
        /// </summary>
        /// <remarks>
        /// The <i>last</i> match, not the first: a chained row can quote an older
        /// <c>exit …</c> clause upstream, and the outermost is the one naming the
        /// death. For a single-clause row, first and last agree.
        /// </remarks>
        public static string? ClassOf(string? details)
        {
            // A null row counts as empty text, so it matches nothing and yields null rather than
            // throwing.
            var last = Clause().Matches(details ?? string.Empty).LastOrDefault();
            // Group 1 is the bare class, so "memory-cap" comes back as "memoryCap".
            return last is null ? null : Identifier(last.Groups[1].Value);
        }

        /// <summary>
        /// Matches clauses such as "exit -1 (killed)" or "exit 137 (memory-cap)"; the code may be
        /// negative, and the class may hold only lowercase letters, digits, '-' and '='.
        /// </summary>
        [GeneratedRegex(@"exit -?\d+ \(([a-z0-9=-]+)\)")]
        private static partial Regex Clause();

        /// <summary>The rendering of an exit-class identifier: the words split on
        /// <c>-</c> and <c>=</c> are joined, each after the first capitalised —
        /// <c>unhandled-managed</c> → <c>unhandledManaged</c>.</summary>
        public static string Identifier(string exitClass) =>
            string.Concat(exitClass
                .Split(['-', '='], StringSplitOptions.RemoveEmptyEntries)
                .Select((word, i) => i == 0 ? word : char.ToUpperInvariant(word[0]) + word[1..]));

        /// <summary>The exit code of a child that has already exited, and
        /// <c>null</c> while it is alive or was never started.</summary>
        public static int? CodeOf(Process process)
        {
            try
            {
                // A null process matches no pattern and yields null.
                return process is { HasExited: true } ? process.ExitCode : null;
            }
            catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Classify an exit for the operator. Precedence: a code this layer
        /// <i>knows</i> wins over the shared classifier — a fail-fast, a worker-side
        /// unhandled managed exception, and the supervision sentinel (<c>-1</c>:
        /// killed) own their own words.
        /// </summary>
        public static string Classify(int exitCode)
        {
            // These arms are tested before the shared classifier, so -1 always reads "killed"
            // here.
            return exitCode switch
            {
                // COR_E_FAILFAST — the process called Environment.FailFast.
                unchecked((int)0x80131623) => "fail-fast",

                // The .NET runtime's exception code (0xE0434352) — an unhandled
                // managed exception reached the runtime's unhandled handler and
                // killed the process.
                unchecked((int)0xE0434352) => "unhandled-managed",

                -1 => "killed",

                _ => ChildExit.Classify(exitCode),
            };
        }

        /// <summary>The exits named <c>memory-cap</c>: exit 137 (SIGKILL — the bash
        /// 128+9 convention) and 0x80131623 (COR_E_FAILFAST, the code
        /// <c>Classify</c> draws for <c>fail-fast</c>).</summary>
        public static bool IsMemoryCap(int exitCode)
            => exitCode is unchecked((int)0x80131623) or 137;

        /// <summary>
        /// Reap a child the engine has given up on: wait up to <paramref name="grace"/>
        /// for it to exit, then kill it if it is still running, and classify the
        /// exit. Always returns within roughly <paramref name="grace"/> plus the OS
        /// kill.
        /// </summary>
        public static async Task<(string Details, string? ClassKey, bool Killed)> ReapAsync(
            Process process, string reason, string? errorKey, TimeSpan grace)
        {
            var exited = await WaitForExitAsync(process, grace).ConfigureAwait(false);
            var killed = false;
            if (!exited)
            {
                KillQuietly(process);
                killed = true;
            }

            int? code = null;
            // The code is read again after any kill; if it cannot be read, the summary says
            // "exited" and the reap still returns.
            try { code = process.HasExited ? process.ExitCode : null; }
            catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException) { }

            var cls = code.HasValue ? Describe(code.Value) : "exited";
            // The grace is printed as whole seconds, so DyingGrace shows as "10s".
            var summary = killed
                ? $"{errorKey ?? "worker"} {reason}: {cls} — engine killed process {process.Id} after {grace.TotalSeconds:0}s grace"
                : $"{errorKey ?? "worker"} {reason}: {cls} — process {process.Id}";
            // The class key is the caller's errorKey, passed through unchanged, not derived from
            // the exit code.
            return (summary, errorKey, killed);
        }

        private static async Task<bool> WaitForExitAsync(Process p, TimeSpan timeout)
        {
            // The timeout clock starts here, so the grace covers only the wait itself.
            using var cts = new System.Threading.CancellationTokenSource(timeout);
            // On timeout, exit is checked again because the child may have exited just as the
            // token fired; that counts as exited and avoids a kill.
            try { await p.WaitForExitAsync(cts.Token).ConfigureAwait(false); return true; }
            catch (OperationCanceledException) { return p.HasExited; }
        }

        public static void KillQuietly(Process process)
        {
            // The whole tree is killed so that processes the worker started do not outlive it;
            // errors from a child that is gone or not accessible are swallowed.
            try { if (!process.HasExited) process.Kill(entireProcessTree: true); }
            catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException) { }
        }
    }
}
