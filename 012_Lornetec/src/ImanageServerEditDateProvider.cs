using System;
using Lornetec.Dms;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.InputFile;

/// <summary>
/// Resolves the server edit date for any file the Imanage connector handles,
/// by querying the Imanage document metadata and returning its EditDate.
/// </summary>
public sealed class ImanageServerEditDateProvider : IServerEditDateProvider
{
    /// <summary>
    /// Used only for metadata lookups; each TryGetServerEditUtc call makes one GetDocumentInfo
    /// request, with no caching here.
    /// </summary>
    private readonly ImanageService imanageService;

    /// <param name="imanageService">
    /// The connector's iManage client used to fetch document metadata.
    /// </param>
    public ImanageServerEditDateProvider(ImanageService imanageService)
    {
        this.imanageService = imanageService;
    }

    public bool CanHandle(IInputFile file)
    {
        return file is ImanageFileDescriptor;
    }

    public bool TryGetServerEditUtc(IInputFile file, out DateTime utc)
    {
        utc = default;

        // Callers may skip CanHandle, so the type check is repeated and other files get false with
        // utc left at default.
        if (file is not ImanageFileDescriptor imagDescriptor)
        {
            return false;
        }

        // Any result other than ImanageSuccess, including a failure result, yields false rather
        // than throwing.
        if (imanageService.GetDocumentInfo(imagDescriptor.Library, imagDescriptor.DocumentId)
            is ImanageSuccess<Lornetec.Dms.Imanage.Models.IImanageDocumentInfo> success)
        {
            // Convert Imanage's EditDate to UTC.
            utc = success.Result.EditDate.ToUniversalTime();
            return true;
        }

        // Failure (not found, auth, or transient) → report no value.
        return false;
    }
}
