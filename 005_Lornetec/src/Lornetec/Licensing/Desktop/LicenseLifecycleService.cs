/*
 * Drives a daily license check from a periodic signal source: Start subscribes once, and each
 * signal runs RunPeriodicCheck to completion before the subscriber returns. The check re-evaluates
 * the validator with the daily-timer trigger. When activated it then runs a silent renewal check;
 * when no license is cached or the result is unlicensed it runs background recovery. Start and
 * Dispose share a lock and a disposed flag, so the subscription is created at most once and never
 * after disposal.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.Licensing.Desktop
{
    /// <summary>
    /// Background lifecycle management: periodic license validation
    /// and renewal checks on a daily schedule.
    /// </summary>
    public class LicenseLifecycleService : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseLifecycleService));
        private readonly LicenseValidator validator;
        private readonly ILicenseRecoveryHandler recoveryHandler;
        private readonly IPeriodicSignalSource signalSource;
        private readonly object syncRoot = new();
        private IDisposable? periodicSubscription;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseLifecycleService"/> class.
        /// </summary>
        /// <param name="validator">License validator used for periodic checks.</param>
        /// <param name="recoveryHandler">Handler for license renewal and activation.</param>
        /// <param name="signalSource">Periodic signal source that drives background work.</param>
        public LicenseLifecycleService(
                LicenseValidator validator
                , ILicenseRecoveryHandler recoveryHandler
                , IPeriodicSignalSource signalSource
                ) {
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.recoveryHandler = recoveryHandler ?? throw new ArgumentNullException(nameof(recoveryHandler));
            this.signalSource = signalSource ?? throw new ArgumentNullException(nameof(signalSource));
        }

        public void Start()
        {
            lock (syncRoot)
            {
                // Start does nothing once disposed or already subscribed, so repeated calls never
                // add a second daily schedule.
                if (disposed || periodicSubscription != null) {
                    return;
                }

                // The first signal falls one minute past the next local midnight, then repeats
                // every 24 hours. Started at 15:00 on a Monday, checks run Tuesday 00:01,
                // Wednesday 00:01, and so on. The handler blocks until the async check finishes.
                this.periodicSubscription = signalSource.Signals(
                        new DateTimeOffset(DateTime.Today.AddDays(1).AddMinutes(1)),
                        TimeSpan.FromHours(24)
                        )
                        .Subscribe(_ => RunPeriodicCheck()
                        .GetAwaiter()
                        .GetResult());
            }
        }

        /// <summary>
        /// A daily check: triggers online license validation and, if activated, verifies
        /// license renewal status.
        /// </summary>
        public async Task RunPeriodicCheck()
        {
            try {
                Log.Debug("Triggering background license validation...");

                LicenseCheckOutcome outcome = await this.validator
                        .SetActivation(LicenseCheckTrigger.DailyTimer)
                        .ConfigureAwait(false);

                // An activated license only needs the silent renewal path; returning here skips
                // the recovery switch below.
                if (this.validator.Activated)
                {
                    await this.recoveryHandler.CheckIfRenew(true).ConfigureAwait(false);
                    return;
                }

                // Recovery is attempted only when no license is cached or the check came back
                // unlicensed; other outcomes are only logged.
                switch (outcome)
                {
                    case LicenseCheckOutcome.NoCachedLicense:
                    case LicenseCheckOutcome.Unlicensed:
                        {
                            await this.recoveryHandler.TryBackgroundRecovery().ConfigureAwait(false);
                            break;
                        }
                    default:
                        Log.Debug($"Daily check ended unlicensed as {outcome}; skipping recovery.");
                        break;
                }
            }
            catch (Exception e) {
                // Failures are logged and swallowed, so no exception leaves the check and reaches
                // the signal subscription that called it.
                Log.Error("Periodic license check failed.", e);
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            lock (syncRoot) {
                // Repeated Dispose calls return early; the first call ends the schedule and marks
                // the service so later Start calls do nothing.
                if (disposed) {
                    return;
                }

                periodicSubscription?.Dispose();
                disposed = true;
            }
        }
    }
}
