/*
 * Session contract covering setup, login, token refresh and current login state; Region is
 * nullable, so it may be unset.
 */
using Lornetec.Dms.NetDocuments.Models;

namespace Lornetec.Dms.NetDocuments;

public interface INetDocsSession
{
    void Initialize();
    void Login();
    void ForceTokenRefresh();
    NetDocumentApiRegionCode? Region { get; }
    string AccessToken { get; }
    string UserName { get; }
    bool CheckIn { get; }
    bool HasCachedLogin { get; }
}
