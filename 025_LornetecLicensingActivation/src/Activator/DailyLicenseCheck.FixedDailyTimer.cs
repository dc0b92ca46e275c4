/*
 * Schedules a daily license renewal check on a timer from the injected TimeProvider. The first
 * tick comes at one minute past the next local midnight, and later ticks follow every 24 hours.
 * Start and Dispose share a lock, so the timer is created at most once and never after disposal.
 * Each tick waits synchronously for the activator's RenewIfDue on the timer's thread, and every
 * failure is logged rather than thrown.
 */
using Log4NetActivation = log4net.LogManager;
using log4net;
using System.Threading;

namespace Lornetec.Licensing.Activation.Activator;

//Each night, re-validate the held license through the activator. Dispose to stop.
public sealed class DailyLicenseCheck : IDisposable
{
    private static readonly ILog Log = Log4NetActivation.GetLogger(typeof(DailyLicenseCheck));

    private readonly ILicenseActivator _activator;
    private readonly TimeProvider _timeProvider;
    private readonly Lock _sync = new();

    private ITimer? _timer;
    private bool _disposed;

    public DailyLicenseCheck(ILicenseActivator activator, TimeProvider timeProvider)
    {
        _activator = activator ?? throw new ArgumentNullException(nameof(activator));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    //Idempotent; starts at most one timer, ticking at local 00:01 and every 24h.
    public void Start()
    {
        using (_sync.EnterScope())
        {
            if (_disposed || _timer != null)
            {
                return;
            }

            DateTimeOffset now = _timeProvider.GetLocalNow();
            // This is the time to the next local 00:01. At 22:30 it is 1h31m, and at 00:00:30 it
            // is 24h00m30s, so a start just after midnight skips that day's 00:01.
            TimeSpan toFirstRun = now.Date.AddDays(1).AddMinutes(1) - now.DateTime;

            _timer = _timeProvider.CreateTimer(OnTick, null, toFirstRun, TimeSpan.FromDays(1));
        }
    }

    //Never throws: diagnostics must not take the app with them.
    async Task RunAsync()
    {
        try
        {
            Log.Debug("Triggering background license validation...");

            LicenseRenewalResult result = await _activator.RenewIfDue(LicenseRenewalTrigger.DailyTimer).ConfigureAwait(false);

            Log.Debug($"Daily check ended as {result.Outcome}.");
        }
        catch (Exception exception)
        {
            Log.Error("Periodic license check failed.", exception);
        }
    }

    void OnTick(object? state)
    {
        // Blocks the timer callback until the check ends; RunAsync catches every exception, so
        // GetResult does not throw here.
        RunAsync().GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        using (_sync.EnterScope())
        {
            if (_disposed)
            {
                return;
            }

            _timer?.Dispose();
            // Set under the lock so a later Start returns without creating a new timer.
            _disposed = true;
        }
    }
}
