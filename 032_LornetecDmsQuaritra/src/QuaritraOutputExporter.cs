using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Culture;
using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Exports a single document to Renvobex 365 through its save dialog. PDF, Word (<c>.docx</c>), Excel
/// (<c>.xlsx</c>) and PowerPoint (<c>.pptx</c>) are supported.
/// </summary>
public sealed class QuaritraOutputExporter : IOutputExporter
{
    /// <summary>
    /// Subtracted from the save time before the saved document's version is stamped, to allow for clock skew.
    /// </summary>
    private static readonly TimeSpan sUnknownVersionSkewTolerance = TimeSpan.FromMinutes(2);

    private readonly IQuaritraDialogClient mDialogClient;
    private readonly IQuaritraTokenCache mTokens;
    private readonly IQuaritraRestClient mRestClient;
    private readonly Func<DateTimeOffset> mNow;

    internal QuaritraOutputExporter(
        IQuaritraDialogClient dialogClient,
        IQuaritraTokenCache tokens,
        IQuaritraRestClient restClient,
        Func<DateTimeOffset>? now)
    {
        mDialogClient = dialogClient;
        mTokens = tokens;
        mRestClient = restClient;
        mNow = now ?? (() => DateTimeOffset.UtcNow);
    }

    /// <inheritdoc />
    public ExporterId Id => ExporterId.Quaritra;

    /// <inheritdoc />
    public string Label => Culture.Export.Exporter_Quaritra_Label;

    /// <inheritdoc />
    public string RibbonLabel => Culture.Shared.Quaritra;

    /// <inheritdoc />
    public IList<string> SupportedExtensions => new List<string> { "pdf", "docx", "xlsx", "pptx" };

    /// <inheritdoc />
    public bool SupportsMultiple => false;

    /// <inheritdoc />
    public bool IsIntegrationExporter => true;

    /// <inheritdoc />
    public string ActionLabel => Culture.Shared.Upload;

    /// <inheritdoc />
    public int FilePathMaxCharacterLimit => 255;

    /// <summary>
    /// Opens Renvobex's save dialog for the single export target, remembers any access token it returned and
    /// reports the outcome.
    /// </summary>
    public ExporterResult Export(ExportTarget[] files, ExporterOptions? options = null)
    {
        Assert.That(files.Length == 1, Lornetec.Culture.Messages.Error_SingleFileExporter);

        // Only one target reaches this point, because the assertion above fails for any other
        // count.
        ExportTarget target = files.Single()!;
        // The time is read before the dialog opens, so the version cutoff comes before the user's
        // save. For example, a dialog opened at 10:00 gives a cutoff of 09:58.
        DateTimeOffset savedAt = this.mNow();

        QuaritraDialogResult result = this.mDialogClient.Save((string)target.Source, target.ExportName.ToString());

        // The token is kept whatever the status, so a cancelled or failed save still leaves the
        // caller signed in.
        if (result.AccessToken != null)
        {
            this.mTokens.Remember(result.AccessToken);
        }

        // Any status other than Succeeded or Cancelled falls through to failure, using the
        // service's own message when it sent one.
        return result.Status switch
        {
            QuaritraDialogStatus.Succeeded => this.DescribeSavedFile(result, savedAt),
            QuaritraDialogStatus.Cancelled => new ExporterResult(null, Culture.Messages.Exporter_Quaritra_Cancelled),
            _ => new ExporterResult(false, result.ErrorMessage ?? Culture.Messages.Exporter_Quaritra_Failed)
        };
    }

    /// <summary>
    /// Builds the successful result for a save, stamping the saved document's version when the dialog returned
    /// an access token.
    /// </summary>
    private ExporterResult DescribeSavedFile(QuaritraDialogResult result, DateTimeOffset savedAt)
    {
        ExporterResult succeeded = new ExporterResult(true, Culture.Messages.Exporter_Quaritra_Success);
        // A success with no picked files is still reported as success, just without a saved name
        // or version.
        if (result.Files.Count == 0)
        {
            return succeeded;
        }

        // Only the first file is described, because this exporter never saves more than one.
        QuaritraFileDescriptor descriptor = result.Files[0];
        // The version is only stamped with a token from this same round trip, so without one the
        // descriptor is returned as the dialog gave it.
        if (result.AccessToken != null)
        {
            descriptor = QuaritraCurrentVersion.Stamp(
                descriptor,
                this.mTokens,
                this.mRestClient,
                savedAt - sUnknownVersionSkewTolerance);
        }

        // The placeholder check compares the name without its extension, so "QuaritraDocument.pdf"
        // still counts as unnamed.
        string suggested = descriptor.OriginalFileName.ToString();

        // A document that only carries Renvobex's placeholder name is not reported back as a saved name.
        string? saved = System.IO.Path.GetFileNameWithoutExtension(suggested) == QuaritraResultMapper.UnnamedDocument
            ? null
            : suggested;

        return succeeded
            with
            {
                SavedFileName = saved,
                SavedVersion = descriptor.Version
            };
    }
}
