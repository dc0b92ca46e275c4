using System.Collections.Generic;
using Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// The exporter kinds that upload to a document management system, in the order the export
/// handler routes them (SharePoint, iManage, Quaritra, NetDocuments).
/// </summary>
internal static class DmsExporters
{
    public static readonly IReadOnlyList<EMetadataExporterKind> Targets =
    [
        EMetadataExporterKind.Sharepoint,
        EMetadataExporterKind.SharepointBulk,
        EMetadataExporterKind.Imanage,
        EMetadataExporterKind.ImanageNewVersion,
        EMetadataExporterKind.ImanageBulk,
        EMetadataExporterKind.Quaritra,
        EMetadataExporterKind.NetDocuments,
        EMetadataExporterKind.NetDocumentsBulk,
    ];
}
