/*
 * Runs a license renewal at most once per local calendar day by polling every ten minutes on a
 * timer made by the injected time provider. Start, the timer callback and Dispose share the timer,
 * the last trigger date and the disposed flag, all guarded by one lock. The renewal runs outside
 * the lock, and any exception from it is logged rather than thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.Licensing.Activation.Activator;

public sealed class DailyLicenseCheck : IDisposable
{
    internal static readonly TimeSpan PollInterval = TimeSpan.FromMinutes(10);

    private static readonly TimeSpan TriggerTimeOfDay = TimeSpan.FromMinutes(1);
    private static readonly ILog log = LogManager.GetLogger(typeof(DailyLicenseCheck));

    private readonly ILicenseActivator activator;
    private readonly TimeProvider timeProvider;
    private readonly Lock gate = new();
    private ITimer timer;
    private DateTime lastTriggerDate;
    private bool disposed;

    public DailyLicenseCheck(ILicenseActivator activator, TimeProvider timeProvider)
    {
        this.activator = activator ?? throw new ArgumentNullException(nameof(activator));
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public void Start()
    {
        lock (gate)
        {
            // Calling Start again, or after Dispose, does nothing.
            if (disposed || timer != null)
            {
                return;
            }

            // Seeding with today's date skips the start day, so a start at 15:00 first triggers on
            // the next day's first poll at or after 00:01.
            lastTriggerDate = timeProvider.GetLocalNow().Date;
            timer = timeProvider.CreateTimer(
                OnTimerElapsed,
                null,
                PollInterval,
                PollInterval);
        }
    }

    private void OnTimerElapsed(object state)
    {
        lock (gate)
        {
            DateTimeOffset now = timeProvider.GetLocalNow();
            if (disposed || now.Date == lastTriggerDate || now.TimeOfDay < TriggerTimeOfDay)
            {
                return;
            }

            // The date is recorded before renewal, so a failed renewal is not retried that day.
            lastTriggerDate = now.Date;
        }

        // Blocks the timer thread until renewal ends, but Dispose can still take the lock
        // meanwhile.
        TriggerValidationAsync().GetAwaiter().GetResult();
    }

    private async Task TriggerValidationAsync()
    {
        try
        {
            log.Debug("Triggering background license validation...");
            var result = await activator
                .RenewIfDue(LicenseRenewalTrigger.DailyTimer)
                .ConfigureAwait(false);
            log.Debug($"Daily check ended as {result.Outcome}.");
        }
        catch (Exception ex)
        {
            log.Error("Periodic license check failed.", ex);
        }
    }

    public void Dispose()
    {
        lock (gate)
        {
            if (disposed)
            {
                return;
            }

            timer?.Dispose();
            disposed = true;
        }
    }
}
