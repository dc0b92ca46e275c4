/*
 * Collects basic file-system metadata for a file of any type: owner, UTC creation time, extension
 * and size. It returns this as a ValidatedFileWithMetadata for the same path. Exceptions are
 * logged and not rethrown, so the result is still returned, holding whatever keys were set before
 * the failure.
 */
using System.IO;
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal record DefaultMetadataExtractionStepContext(FilePath FilePath);

/// <summary>
/// Extracts general file system metadata for any file type.
/// </summary>
internal class DefaultMetadataExtractionStep
    : PreparationStepBase<DefaultMetadataExtractionStepContext, ValidatedFile>
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DefaultMetadataExtractionStep));

    public DefaultMetadataExtractionStep(PreparationCachingService cache) : base(cache)
    {
    }

    public override PreparationStep Step => PreparationStep.DefaultMetadataExtraction;

    protected override DefaultMetadataExtractionStepContext PrepareStepContext(DocumentPreparationContext context,
        ValidatedFile prevStepResult)
    {
        return new DefaultMetadataExtractionStepContext(prevStepResult.FilePath);
    }

    protected override Task<IPreparationResult> Run(ContextId contextId,
        DefaultMetadataExtractionStepContext context,
        CancellationToken cancellationToken)
    {
        var metadata = new Dictionary<MetadataKey, string>();
        var filePath = context.FilePath;

        try
        {
            // The explicit string cast on FilePath supplies the path that FileInfo and
            // GetFileOwner need.
            var fileInfo = new FileInfo((string)filePath);

            metadata[MetadataKey.Author] = GetFileOwner((string)filePath);
            // The "o" format gives a round-trip ISO 8601 timestamp.
            metadata[MetadataKey.Created] = fileInfo.CreationTimeUtc.ToString("o");
            metadata[MetadataKey.FileExtension] = fileInfo.Extension;
            // Size in kilobytes, rounded up: 0 bytes gives 0, 1 byte gives (1+1023)/1024 = 1, 1024
            // gives 1, and 1025 gives 2048/1024 = 2.
            metadata[MetadataKey.FileSize] = $"{(fileInfo.Length + 1023) / 1024}";
        }
        catch(Exception ex)
        {
            Log.Error(ex);
        }
        
        return Task.FromResult<IPreparationResult>(new ValidatedFileWithMetadata(context.FilePath, metadata, null));
    }

    private static string GetFileOwner(string filePath)
    {
        try
        {
            var fileInfo = new FileInfo(filePath);
            // Resolves the owner as an NTAccount name. A null owner or any exception while reading
            // access control yields "Unknown", so this never throws.
            return fileInfo.GetAccessControl().GetOwner(typeof(System.Security.Principal.NTAccount))?.Value ??
                   "Unknown";
        }
        catch
        {
            return "Unknown";
        }
    }
}
