using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// Abstraction over the iManage components that is used during integration.
/// </summary>
public interface IImanageDmsIntegration
{
    /// <summary>
    /// Selects files from the iManage Work local drive.
    /// </summary>
    /// <returns>Selected files.</returns>
    FileDataDto[] SelectFiles();

    /// <summary>
    /// Exports the given documents to iManage as new versions of the same
    /// documents.
    /// </summary>
    /// <param name="files">Files to be exported to iManage.</param>
    /// <returns>Summary of the operation.</returns>
    DmsExportSummary ExportAsNewVersions(
        IReadOnlyList<DmsExportItem> files);

    /// <summary>
    /// Exports the given documents to iManage, where each document will be
    /// exported to its own folder.
    /// </summary>
    /// <param name="files">Files to be exported to iManage.</param>
    /// <returns>Summary of the operation.</returns>
    DmsExportSummary ExportDifferentFolders(
        IReadOnlyList<DmsExportItem> files);

    /// <summary>
    /// Exports the given documents to iManage in one batched request with a
    /// progress callback.
    /// </summary>
    /// <param name="files">Files to be exported to iManage.</param>
    /// <param name="onProgress">
    /// Called as <c>(processed, total)</c> as the export proceeds.
    /// </param>
    /// <returns>Summary of the operation.</returns>
    DmsExportSummary ExportBulk(
        IReadOnlyList<DmsExportItem> files,
        Action<int, int> onProgress);
}

/// <summary>
/// Abstraction over the Quaritra components that is used during integration.
/// </summary>
public interface IQuaritraDmsIntegration
{
    /// <summary>
    /// Selects files from the Quaritra local drive.
    /// </summary>
    /// <returns>Selected files.</returns>
    FileDataDto[] SelectFiles();

    /// <summary>
    /// Exports the given files to Quaritra.
    /// </summary>
    /// <param name="files">Files to be exported.</param>
    /// <returns>Summary of the operation.</returns>
    DmsExportSummary ExportPerFile(
        IReadOnlyList<DmsExportItem> files);
}

/// <summary>
/// Per tenant cleanup run when the user removes an Quaritra tenant account.
/// </summary>
internal interface IQuaritraRemovedTenantCleanup
{
    /// <summary>
    /// Forgets everything the removed tenant left behind.
    /// </summary>
    /// <param name="tenantUrl">URL of the removed tenant.</param>
    Task ForgetAsync(string tenantUrl);
}

/// <summary>
/// Signs the user in to an Quaritra tenant.
/// </summary>
internal interface IQuaritraSignIn
{
    /// <summary>
    /// Signs in to <paramref name="tenant"/>.
    /// </summary>
    /// <param name="tenant">
    /// The tenant URL as the user entered it.
    /// </param>
    /// <returns>
    /// <c>true</c> once signed in; otherwise, <c>false</c>.
    /// </returns>
    bool SignIn(Uri tenant);
}

/// <summary>
/// Abstraction over the NetDocs components that is used during integration.
/// </summary>
public interface INetDocsDmsIntegration
{
    /// <summary>
    /// Gets a value indicating whether selecting files from the NetDocs local
    /// drive and exporting to it are enabled.
    /// </summary>
    /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
    bool IsEnabled { get; }

    /// <summary>
    /// Selects files from the NetDocs local drive.
    /// </summary>
    /// <returns>Selected files.</returns>
    FileDataDto[] SelectFiles();

    /// <summary>
    /// Exports the given files to NetDocs.
    /// </summary>
    /// <param name="files">Files to be exported.</param>
    /// <returns>Summary of the operation.</returns>
    DmsExportSummary Export(IReadOnlyList<DmsExportItem> files);

    /// <summary>
    /// Exports the given documents to NetDocs in one batched request with a
    /// progress callback.
    /// </summary>
    /// <param name="files">Files to be exported to NetDocs.</param>
    /// <param name="onProgress">
    /// Called as <c>(processed, total)</c> as the export proceeds.
    /// </param>
    /// <returns>Summary of the operation.</returns>
    DmsExportSummary ExportBulk(
        IReadOnlyList<DmsExportItem> files, Action<int, int> onProgress);
}

/// <summary>
/// Abstraction over the SharePoint components that is used during integration.
/// </summary>
public interface ISharePointDmsIntegration
{
    /// <summary>
    /// Selects files from the SharePoint local drive.
    /// </summary>
    /// <returns>Selected files.</returns>
    FileDataDto[] SelectFiles();

    /// <summary>
    /// Exports the given files to SharePoint.
    /// </summary>
    /// <param name="files">Files to be exported.</param>
    /// <returns>Summary of the operation.</returns>
    DmsExportSummary ExportPerFile(
        IReadOnlyList<DmsExportItem> files);

    /// <summary>
    /// Exports the given files to SharePoint in one batched run with a
    /// progress callback.
    /// </summary>
    /// <param name="files">Files to be exported to SharePoint.</param>
    /// <param name="onProgress">
    /// Called as <c>(processed, total)</c> as the export proceeds.
    /// </param>
    /// <returns>Summary of the operation.</returns>
    DmsExportSummary ExportBulk(
        IReadOnlyList<DmsExportItem> files,
        Action<int, int> onProgress);
}
