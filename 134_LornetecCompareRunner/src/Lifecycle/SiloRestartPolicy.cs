using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.CompareRunner.Lifecycle
{
   /// <summary>
   /// Consecutive-failure accounting for the silo watchdog.
   ///
   /// A silo that dies almost immediately is crash-looping, and a tight respawn loop burns CPU.
   /// Each silo (the primary host and every extra Orleans silo) gets its own counter;
   /// <see cref="Exit.ConsecutiveFailures"/> drives a linear back-off up to a five second cap.
   /// A silo that stays up for a sustained window (see <see cref="SustainedUptime"/>) resets its counter.
   /// </summary>
   /// <remarks>
   /// Not thread-safe. Each silo's counter is only touched from that silo's supervision loop;
   /// <see cref="ClusterTornDown"/> and <see cref="CrashLoopReason(bool)"/> read all of them and must be
   /// called while no loop is mid-respawn.
   /// </remarks>
   internal sealed class SiloRestartPolicy
   {
      /// <summary>
      /// How long a silo has to stay up before its consecutive-failure counter is treated as
      /// recovered and reset.
      /// </summary>
      private static readonly TimeSpan SustainedUptime = TimeSpan.FromSeconds(30);

      /// <summary>
      /// How long to back off before rebuilding the whole cluster once the primary has reached
      /// <see cref="CrashLoopThreshold"/> consecutive failures.
      /// </summary>
      private static readonly TimeSpan SettledClusterRebuild = TimeSpan.FromSeconds(60);

      /// <summary>
      /// Once a silo has died this many times in a row it is treated as crash-looping.
      /// </summary>
      internal const int CrashLoopThreshold = 3;

      /// <summary>
      /// Started defaults to DateTime.MinValue. An exit recorded before PrimaryStarted therefore
      /// looks like a long uptime and resets the counter.
      /// </summary>
      private readonly Tracker _primary = new();

      /// <summary>
      /// Tracked by <c>SiloInstance</c> rather than by position: the supervision loops sit on a
      /// background thread-pool thread, which makes no ordering guarantee across wake-ups.
      /// </summary>
      private readonly Dictionary<int, Tracker> _workers = new();

      public void PrimaryStarted() => _primary.Started = DateTime.UtcNow;

      public Exit PrimaryExited(string exit)
      {
         // Exits of the primary are delayed by ClusterRebuildDelay, not by the plain back-off that
         // worker exits use.
         var (uptime, consecutiveFailures) = Record(_primary, exit);
         return new Exit(uptime, consecutiveFailures, ClusterRebuildDelay(consecutiveFailures));
      }

      public void WorkerStarted(int siloInstance)
      {
         if (!_workers.TryGetValue(siloInstance, out var tracker))
         {
            tracker = new Tracker();
            _workers[siloInstance] = tracker;
         }
         tracker.Started = DateTime.UtcNow;
      }

      public Exit WorkerExited(int siloInstance, string exit)
      {
         // WorkerStarted must have been called for this instance, or the lookup throws. After
         // ClusterTornDown clears the workers, each one needs a fresh WorkerStarted.
         var (uptime, consecutiveFailures) = Record(_workers[siloInstance], exit);
         return new Exit(uptime, consecutiveFailures, LinearBackoff(consecutiveFailures));
      }

      /// <summary>
      /// The cluster has been torn down — every silo was tripped together — so all of them start
      /// over from a clean slate. <paramref name="primaryRunning"/> says whether the primary
      /// process was still alive when it happened: only if it was is the rebuild evidence that the
      /// primary itself is stable. A primary that crashed has proven nothing about its own
      /// stability just because it managed to relay the teardown.
      /// </summary>
      public void ClusterTornDown(bool primaryRunning)
      {
         // A primary that was already down, or that has been up for less than 30 seconds, keeps
         // its count across the teardown.
         if (primaryRunning && DateTime.UtcNow - _primary.Started >= SustainedUptime)
         {
            _primary.ConsecutiveFailures = 0;
         }
         // Worker counters are always dropped, whatever the primary's state.
         _workers.Clear();
      }

      /// <summary>
      /// The most recent exit summary for the first silo — in supervision order — that has hit
      /// <see cref="CrashLoopThreshold"/> consecutive failures, or null if no silo is crash-
      /// looping.
      /// </summary>
      public string CrashLoopReason(bool primaryRunning) => CrashLoopReason(
         (_primary.ConsecutiveFailures, _primary.LastExit),
         primaryRunning,
         _workers.OrderBy(kv => kv.Key).Select(kv => ($"worker silo {kv.Key}", kv.Value.ConsecutiveFailures, kv.Value.LastExit)).ToList());

      internal static string CrashLoopReason(
         (int ConsecutiveFailures, string LastExit) primary,
         bool primaryRunning,
         IReadOnlyCollection<(string Silo, int ConsecutiveFailures, string LastExit)> workers)
      {
         // A primary that is still running is never reported here, however many times it has
         // failed.
         if (!primaryRunning && primary.ConsecutiveFailures >= CrashLoopThreshold)
         {
            return $"primary silo exited {primary.ConsecutiveFailures}x — {primary.LastExit}";
         }

         // A report needs at least one worker, and every worker must be at the threshold. A single
         // healthy worker suppresses it.
         if (workers.Count == 0 || workers.Any(w => w.ConsecutiveFailures < CrashLoopThreshold))
         {
            return null;
         }

         // Because the list is ordered by SiloInstance, this is the lowest-numbered worker.
         var (silo, consecutiveFailures, lastExit) = workers.First();
         return $"every worker silo is crash-looping; {silo} exited {consecutiveFailures}x — {lastExit}";
      }

      /// <summary>
      /// Failures 1 and 2 wait 500 ms and 1000 ms. From the third failure on, the wait jumps to 60
      /// s.
      /// </summary>
      internal static TimeSpan ClusterRebuildDelay(int consecutiveFailures) =>
         consecutiveFailures < CrashLoopThreshold
            ? LinearBackoff(consecutiveFailures)
            : SettledClusterRebuild;

      /// <summary>
      /// Adds 500 ms per failure up to a 5000 ms cap, which is reached at 10 failures. Zero
      /// failures give no delay.
      /// </summary>
      private static TimeSpan LinearBackoff(int consecutiveFailures) => TimeSpan.FromMilliseconds(Math.Min(500 * consecutiveFailures, 5000));

      private static (TimeSpan Uptime, int ConsecutiveFailures) Record(Tracker tracker, string exit)
      {
         // A sustained window since start means this life was stable: recovered, so a crash loop
         // has not built up.
         var uptime = DateTime.UtcNow - tracker.Started;
         // The reset comes before the increment, so an exit after a stable life counts as 1 rather
         // than 0. The delay for that exit is then 500 ms.
         if (uptime >= SustainedUptime)
         {
            tracker.ConsecutiveFailures = 0;
         }
         tracker.ConsecutiveFailures++;
         tracker.LastExit = exit;
         return (uptime, tracker.ConsecutiveFailures);
      }

      private sealed class Tracker
      {
         public DateTime Started;
         public int ConsecutiveFailures;
         public string LastExit;
      }

      /// <summary>
      /// The outcome of recording one silo exit.
      /// </summary>
      /// <param name="Uptime">
      /// How long this life lasted. A sustained window since start means the life was stable, so
      /// the consecutive-failure counter is reset before this exit is counted.
      /// </param>
      /// <param name="ConsecutiveFailures">
      /// How many relatively short-lived exits in a row, including this one. Drives the
      /// back-off and the crash-loop wording.
      /// </param>
      /// <param name="Delay">How long to back off before respawning.</param>
      public readonly record struct Exit(TimeSpan Uptime, int ConsecutiveFailures, TimeSpan Delay);
   }
}
