/*
 * Supplies client ID and secret per region code, so credentials can differ between regions.
 */
using Lornetec.Dms.NetDocuments.Models;

namespace Lornetec.Dms.NetDocuments;

public interface INetDocsConfig
{
    string GetClientSecret(NetDocumentApiRegionCode region);
    string GetClientId(NetDocumentApiRegionCode region);
}
