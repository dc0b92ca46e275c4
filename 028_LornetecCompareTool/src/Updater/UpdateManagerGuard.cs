/*
 * Keeps at most one Velopack UpdateManager at a time. GetManager creates and stores one under a
 * lock, throwing if one is already held, so callers must call ReleaseManager before asking again.
 * ReleaseManager only drops the stored reference. UpdateResult counts as successful only when it
 * carries a non-blank version name.
 */
using System;
using System.Reflection;

using log4net;

#pragma warning disable CA1416
using Velopack;
using Velopack.Locators;


namespace Lornetec.CompareTool.Updater
{
    public static class UpdateManagerGuard
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

        private static object instanceMonitor = new();

        private static UpdateManager _manager;

        public static UpdateManager GetManager(string directoryPath)
        {
            Log.Info("Get update manager.");

            lock (instanceMonitor)
            {
                // A second call without a release in between throws instead of creating a second
                // manager.
                if (_manager is not null)
                {
                    throw new InvalidOperationException("Please, dispose before creating a new instance!");
                }

                _manager = new UpdateManager(directoryPath);

                return _manager;
            }
        }

        public static void ReleaseManager()
        {
            Log.Debug("Release update manager.");

            if (_manager is not null)
            {
                lock (instanceMonitor)
                {
                    // Only clears the reference; the manager itself is not disposed here.
                    _manager = null;
                }
            }
        }
    }

    public record UpdateResult(string NewVersionName = null)
    {
        /// <summary>
        /// The default null name, or a blank one, gives false.
        /// </summary>
        public bool Success => !string.IsNullOrWhiteSpace(NewVersionName);
    }
}
