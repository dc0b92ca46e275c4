/*
 * View model for the update progress window. The constructor subscribes to the updater's progress,
 * completion and failure events, and UpdateInit starts the update on a thread-pool thread using
 * the strategy read from app settings. Completion may restart the app, while failure sets Message
 * and Failed. Both paths end in RaiseFinished, which marks Finished once under a lock and then
 * fires CloseWindowEventHandler. Dispose detaches the three updater handlers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Velopack;
using System.Windows.Input;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Updater;
using Lornetec.WPF;

namespace Lornetec.CompareTool.Updater
{
    public class UpdateProgressWindowViewModel : LornetecViewModelBase, IDisposable
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(UpdateProgressWindowViewModel));

        private readonly VelopackUpdater m_updater;
        /// <summary>
        /// RaiseFinished invokes this field directly, so a handler has to be attached before the
        /// updater reports completion or failure.
        /// </summary>
        public EventHandler CloseWindowEventHandler;
        /// <summary>
        /// Guards only the check-and-set of Finished in RaiseFinished, so completion and failure
        /// arriving together cannot both pass the check.
        /// </summary>
        private readonly object m_finishedFlagLockObject = new object();
        private bool m_failed;
        private bool m_finished;
        private readonly double m_progressBarMinimum = 0;
        /// <summary>
        /// Bound range for the progress bar, 0 to 150.
        /// </summary>
        private readonly double m_progressBarMaximum = 150;
        /// <summary>
        /// Shown until OnUpdateFailed replaces it with the failure text.
        /// </summary>
        private string m_message = "Installing…";

        public UpdateProgressWindowViewModel(VelopackUpdater updater, IWindowConfigurationProvider windowConfigurationProvider) : base(windowConfigurationProvider)
        {
            m_updater = updater;
            m_updater.UpdateDownloadProgressChanged += OnUpdateDownloadProgressChanged;
            m_updater.UpdateCompleted += OnUpdateComplete;
            m_updater.UpdateFailed += OnUpdateFailed;
            this.Progress = this.ProgressBarMaximum;
        }

        /// <summary>
        /// Actual progress (0-max)
        /// </summary>
        public double Progress
        {
            get => this.ProgressBarValue;
            private set
            {
                if (ProgressBarValue == value) return;
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(ProgressBarValue));
            }
        }
        /// <summary>
        /// CloseWindowEventHandler raise event (Invoke) once 
        /// </summary>
        private void RaiseFinished()
        {
            bool shouldRaise = false;

            // The flag is read and set inside the lock, but the handler runs after the lock is
            // released, so window-closing code never executes while the lock is held.
            lock (m_finishedFlagLockObject)
            {
                if (!this.Finished)
                {
                    this.Finished = true;
                    shouldRaise = true;
                }
            }

            if (shouldRaise)
            {
                this.CloseWindowEventHandler.Invoke(this, EventArgs.Empty);
            }
        }
        public bool Failed
        {
            get => m_failed;
            private set
            {
                // Equality guard skips redundant notifications; Succeeded is notified as well
                // because it is derived from this flag.
                if (m_failed == value) return;
                m_failed = value;
                OnPropertyChanged(nameof(Failed));
                OnPropertyChanged(nameof(Succeeded));
            }
        }
        /// <summary>
        /// In the failure path Failed is set before Finished, so this stays false throughout; it
        /// becomes true only when RaiseFinished runs after a completion with Failed still false.
        /// </summary>
        public bool Succeeded => Finished && !Failed;
        public bool Finished
        {
            get => m_finished;
            private set
            {
                if (m_finished == value) return;
                m_finished = value;
                OnPropertyChanged(nameof(Finished));
                OnPropertyChanged(nameof(Succeeded));
            }
        }

        /// <summary>
        /// Minimum value of progress
        /// </summary>
        public double ProgressBarMinimum => m_progressBarMinimum;

        /// <summary>
        /// Maximum value of progress
        /// </summary>
        public double ProgressBarMaximum => m_progressBarMaximum;

        public string Message
        {
            get { return m_message; }
            set
            {
                // No equality check, so every assignment raises PropertyChanged even for the same
                // text.
                m_message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Current value of progress bar
        /// </summary>
        public double ProgressBarValue => this.ProgressBarMaximum;

        /// <summary>
        /// Do nothing command - used for Escape key disabling
        /// </summary>
        public ICommand DoNothingCommand => new SafeCommand(_ =>
        {
            // Can-execute is always true, so the bound key is consumed and the only effect is this
            // log entry.
            Log.Debug("The user tried to close the update window.");
        }, _ => true);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The Task from Task.Run is discarded, so UpdateInit returns immediately and callers
        /// cannot await the update.
        /// </summary>
        public void UpdateInit() => Task.Run(async () =>
            {
                Log.Info("UpdateProgressWindowUpdate starts...");
                // If the setting is missing or not a member name, TryParse leaves strategy at the
                // enum's zero value, and the update still runs with it.
                Enum.TryParse(System.Configuration.ConfigurationManager.AppSettings["ManualUpdateStrategy"], out UpdateStrategy strategy);
                // ConfigureAwait(false) lets the following PropertyChanged calls run on a pool
                // thread rather than the UI thread.
                await this.m_updater.TriggerUpdate(strategy).ConfigureAwait(false);
                OnPropertyChanged(nameof(this.ProgressBarMaximum));
                OnPropertyChanged(nameof(ProgressBarValue));
            });

        private void OnUpdateComplete(object sender, UpdateCompleteEventArgs e)
        {
            Progress = ProgressBarMaximum;
            Log.Info("Update success event handled. The app will be restarted ...");
            // The app restarts only when a version is reported; with a null version it only logs.
            // RaiseFinished is reached in both cases once RestartApp returns.
            if (e.Version != null)
            {
                Log.Info($"Update done. New version {UpdaterHelper.FormatVersionForChannel(e.Version, Configuration.VersionProvider.CurrentReleaseChannel)}. Restarting the app...");
                this.m_updater.RestartApp();
            }
            else
            {
                Log.Info($"Update finished, but new version not exist for some reason...");
            }
            this.RaiseFinished();
        }

        private void OnUpdateFailed(object sender, EventArgs e)
        {
            // Order matters for bindings: the message changes first, then Failed, then Finished,
            // so Succeeded never flips to true on this path.
            this.Message = "Updating failed.";
            this.Progress = ProgressBarMaximum;
            this.Failed = true;
            this.RaiseFinished();
        }

        private void OnUpdateDownloadProgressChanged(object sender, UpdateProgressEventArgs e)
        {
            // Progress events without arguments are ignored.
            if (e != null)
            {
                Progress = e.Progress;
            }
        }

        private bool disposedValue = false;

        public void Dispose(bool disposing)
        {
            if (disposedValue)
            {
                return;
            }

            // Set before unsubscribing, so a second Dispose call returns at once.
            disposedValue = true;

            // Handlers are detached only on an explicit Dispose; the finalizer path passes false
            // and leaves the updater untouched.
            if (disposing)
            {
                if (this.m_updater != null)
                {
                    this.m_updater.UpdateDownloadProgressChanged -= OnUpdateDownloadProgressChanged;
                    this.m_updater.UpdateCompleted -= OnUpdateComplete;
                    this.m_updater.UpdateFailed -= OnUpdateFailed;
                }
            }
        }

        ~UpdateProgressWindowViewModel()
        {
            Dispose(false);
        }
    }
}
