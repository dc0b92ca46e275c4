/*
 * Routes each DMS pick request to the matching optional integration and reports which DMS sources
 * can be offered. Each selector call falls back to an empty array when its integration is absent
 * or its SelectFiles returns null, so callers never receive null.
 */
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// UI-shell <see cref="Lornetec.Sweeper.Types.IDmsFileSelector"/> that routes a DMS-pick request to the
    /// right DMS-specific integration; a missing integration yields no files.
    /// </summary>
    internal sealed class DmsFileSelector(
        IImanageDmsIntegration? imanage,
        INetDocsDmsIntegration? netDocs,
        ISharePointDmsIntegration? sharePoint,
        IQuaritraDmsIntegration? quaritra) : Lornetec.Sweeper.Types.IDmsFileSelector
    {
        public bool SupportsImanage => imanage is not null;
        /// <summary>
        /// Unlike the other three flags, NetDocuments also needs the integration to report
        /// IsEnabled; a null integration counts as unsupported.
        /// </summary>
        public bool SupportsNetDocuments => netDocs?.IsEnabled ?? false;
        public bool SupportsSharePoint => sharePoint is not null;
        public bool SupportsQuaritra => quaritra is not null;

        public FileDataDto[] SelectImanageFiles() => imanage?.SelectFiles() ?? System.Array.Empty<FileDataDto>();

        public FileDataDto[] SelectNetDocsFiles() => netDocs?.SelectFiles() ?? System.Array.Empty<FileDataDto>();

        public FileDataDto[] SelectSharePointFiles() => sharePoint?.SelectFiles() ?? System.Array.Empty<FileDataDto>();

        public FileDataDto[] SelectQuaritraFiles() => quaritra?.SelectFiles() ?? System.Array.Empty<FileDataDto>();
    }
}
