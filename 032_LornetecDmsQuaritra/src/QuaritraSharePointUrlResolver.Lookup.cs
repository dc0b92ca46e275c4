using System.Net;
using System.Threading;
using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Dms.Quaritra;

public sealed partial class QuaritraSharePointUrlResolver
{
    /// <summary>
    /// Whether Renvobex 365 lists the document for the tenant. A listed document's latest version is kept for
    /// <see cref="Resolve"/>; a definitive miss is remembered for the session, so the tenant is asked only once.
    /// </summary>
    private bool OwnsDocument(Uri tenant, SharePointDocument document)
    {
        if (_queriedThisSession.ContainsKey(document.Url))
        {
            return false;
        }

        try
        {
            using var timeout = new CancellationTokenSource(LookupTimeout);
            QuaritraLatestVersion? latest = AsyncHelpers.RunSync(() =>
                _rest.GetLatestVersionAsync(tenant, document.Url, document.SiteUrl, timeout.Token));
            if (latest is null)
            {
                return RecordMiss(document, "no versions");
            }

            _prepared[document.Url] = latest;
            return true;
        }
        catch (QuaritraRestException e) when (e.StatusCode is { } status && IsDefinitiveMiss(status))
        {
            return RecordMiss(document, "HTTP " + (int)status);
        }
        catch (Exception e)
        {
            // No answer is not a miss: the document is left to SharePoint this time and asked about again later.
            Log.Info($"Renvobex 365 did not answer for {tenant.Host} ({e.GetType().Name}); leaving the document to SharePoint.");
            return false;
        }
    }
}
