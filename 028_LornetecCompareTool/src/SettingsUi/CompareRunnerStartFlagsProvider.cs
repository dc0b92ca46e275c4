/*
 * Supplies compare-runner start options. Two feature flags and the task runner type come from
 * FeatureConfigurationRegistry and are read again on every property get, while the Word interop
 * instance policy is passed straight through from the injected desktop settings provider. A
 * registry read that throws is logged as a warning and replaced by a default: false for the flags
 * and Orleans for the runner type. Those read exceptions therefore do not reach callers.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Office.Word;
using log4net;

namespace Lornetec.CompareTool.SettingsUi
{
    public class CompareRunnerStartFlagsProvider : ICompareRunnerStartFlagsProvider
    {
        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        private static readonly ILog Log = LogManager.GetLogger(typeof(CompareRunnerStartFlagsProvider));

        /// <summary>
        /// The provider is stored as given, and only WordInteropInstancePolicy uses it.
        /// </summary>
        public CompareRunnerStartFlagsProvider(IDesktopSettingsProvider desktopSettingsProvider) =>
            _desktopSettingsProvider = desktopSettingsProvider;

        public bool HeaderFooterEnabled
        {
            get
            {
                // Starts false, so a failed read leaves the flag off; SbsDetectMovesEnabled
                // follows the same pattern.
                var val = false;
                try
                {
                    val = FeatureConfigurationRegistry.HeaderFooterEnabled.Value;
                }
                catch (System.Exception ex)
                {
                    Log.Warn("Unable to read HeaderFooterEnabled flag from registry.", ex);
                }

                return val;
            }
        }

        public bool SbsDetectMovesEnabled
        {
            get
            {
                var val = false;
                try
                {
                    val = FeatureConfigurationRegistry.SbsDetectMovesEnabled.Value;
                }
                catch (System.Exception ex)
                {
                    Log.Warn("Unable to read SbsDetectMovesEnabled flag from registry.", ex);
                }

                return val;
            }
        }

        public TaskRunnerType RunnerType
        {
            get
            {
                try
                {
                    // Any option value other than the two named ones maps to Orleans.
                    return FeatureConfigurationRegistry.TaskRunnerType.Value switch
                    {
                        TaskRunnerTypeOption.Process => TaskRunnerType.WorkerProcess,
                        TaskRunnerTypeOption.Thread => TaskRunnerType.WorkerThread,
                        _ => TaskRunnerType.Orleans,
                    };
                }
                catch (System.Exception ex)
                {
                    Log.Warn("Unable to read TaskRunnerType flag from registry.", ex);
                }

                // Reached only after a failed read; Orleans is then the fallback.
                return TaskRunnerType.Orleans;
            }
        }

        /// <summary>
        /// Unlike the other properties, this read has no try/catch, so any exception from the
        /// settings provider reaches the caller.
        /// </summary>
        public WordInteropInstancePolicy WordInteropInstancePolicy =>
            _desktopSettingsProvider.WordInteropInstancePolicy;
    }
}
