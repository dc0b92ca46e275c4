using System.Collections.Generic;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms;
using Lornetec.Dms.Imanage;

namespace Lornetec.CompareTool.Imanage;

/// <summary>
/// Class is used to handle nullability in case IManage is a co-login app and in browser we do not have IManage to utilize
/// </summary>
public sealed class ImanageFileVersionsProviderWrapper : IDmsInputFileVersionsProvider<ImanageFileDescriptor>
{
    private readonly ImanageFileVersionsProvider provider;
    private readonly IImanageService imanageService;

    public ImanageFileVersionsProviderWrapper(ImanageFileVersionsProvider provider, IImanageService imanageService)
    {
        this.provider = provider;
        this.imanageService = imanageService;
    }

    /// <summary>
    /// Reuses an existing connection; otherwise makes one connect attempt with a null argument and
    /// reports whether it succeeded.
    /// </summary>
    private bool EnsureImanageService()
    {
        if (imanageService.Connected)
        {
            return true;
        }
        var result = imanageService.Connect(null);
        return result.Succeeded;
    }
    public IEnumerable<ImanageFileDescriptor> GetVersionsDescending(ImanageFileDescriptor inputFile)
    {
        // An empty sequence, rather than null or an exception, lets callers enumerate without
        // checks when no connection is possible.
        if (!EnsureImanageService())
        {
            // do not return versions in case IManage is not available
            return [];
        }

        return provider.GetVersionsDescending(inputFile);
    }
}
