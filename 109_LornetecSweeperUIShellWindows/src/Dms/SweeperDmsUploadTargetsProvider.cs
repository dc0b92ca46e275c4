using Lornetec.HttpListener.Sweeper;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Dms;
using Lornetec.Sweeper.UI.Shell.Metadata;
using Lornetec.Sweeper.UI.Shell.Settings;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Lornetec.Sweeper.UI.Shell.Windows.Dms
{
    /// <summary>
    /// Supplies the list of DMS upload targets advertised to the browser client. A target is
    /// advertised only when its integration supports it and its per-target flag is on; a failing
    /// flag read is logged once and treated as "not advertised".
    /// </summary>
    internal sealed class SweeperDmsUploadTargetsProvider : IDmsUploadTargetsProvider
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly Lazy<IDmsFileSelector> _dms;
        private readonly Func<EMetadataExporterKind, bool> _isSwitchedOn;
        private int _initializationFailureLogged;
        private readonly ConcurrentDictionary<EMetadataExporterKind, bool> _availabilityFaultsReported = new();

        public SweeperDmsUploadTargetsProvider(Lazy<IDmsFileSelector> dms)
            : this(dms, IsTargetSwitchedOn)
        {
        }

        internal SweeperDmsUploadTargetsProvider(Lazy<IDmsFileSelector> dms, Func<EMetadataExporterKind, bool> isSwitchedOn)
        {
            _dms = dms;
            _isSwitchedOn = isSwitchedOn;
        }

        public IReadOnlyList<string> GetEnabledTargets()
        {
            IDmsFileSelector selector;
            try
            {
                selector = _dms.Value;
            }
            catch (Exception ex)
            {
                // Logs the startup failure just once across calls and threads; later calls return
                // the empty list quietly.
                if (Interlocked.Exchange(ref _initializationFailureLogged, 1) == 0)
                {
                    logger.Error("DMS integrations could not be started; advertising no upload targets", ex);
                }

                return Array.Empty<string>();
            }

            // Order follows SupportedTargets; each kind is turned into its wire name for the
            // browser.
            return AddinDmsUploader.SupportedTargets
                .Where(kind => IsAdvertised(selector, kind))
                .Select(EMetadataExporterKindWireNames.WireName)
                .ToList();
        }

        /// <summary>
        /// A DMS is advertised when its integration is usable and its per-target flag is on.
        /// </summary>
        private bool IsAdvertised(IDmsFileSelector selector, EMetadataExporterKind kind)
        {
            try
            {
                // Capability is checked first; the injected flag is read only when the integration
                // supports that kind.
                return IsUsable(selector, kind) && _isSwitchedOn(kind);
            }
            catch (Exception ex)
            {
                // Each kind's fault is logged once, so repeated calls do not flood the log.
                if (_availabilityFaultsReported.TryAdd(kind, true))
                {
                    logger.Error($"Could not tell whether {kind} is an enabled DMS upload target; not advertising it", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Integration capability only — the per-target user flag is applied by
        /// <see cref="IsAdvertised"/>, not here.
        /// </summary>
        private static bool IsUsable(IDmsFileSelector selector, EMetadataExporterKind kind) => kind switch
        {
            EMetadataExporterKind.Sharepoint => selector.SupportsSharePoint,
            EMetadataExporterKind.Imanage => selector.SupportsImanage,
            EMetadataExporterKind.NetDocuments => selector.SupportsNetDocuments,
            EMetadataExporterKind.Quaritra => selector.SupportsQuaritra,
            _ => false,
        };

        /// <summary>
        /// The per-target user flag for each DMS.
        /// </summary>
        private static bool IsTargetSwitchedOn(EMetadataExporterKind kind) => kind switch
        {
            EMetadataExporterKind.Sharepoint => SweeperSharePointSettings.Enabled.Value,
            EMetadataExporterKind.Imanage => SweeperImanageSettings.Enabled.Value,
            EMetadataExporterKind.NetDocuments => true,
            EMetadataExporterKind.Quaritra => QuaritraEnablement.IsEffectivelyEnabled,
            _ => false,
        };
    }
}
