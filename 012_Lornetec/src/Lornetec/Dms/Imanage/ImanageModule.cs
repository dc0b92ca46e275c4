using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Sessions;
using Lornetec.Ioc;

namespace Lornetec.Dms.Imanage;

/// <summary>
/// Registers the iManage core: OAuth client and token manager, sessions, the REST client, the library endpoint
/// map and the service itself (as itself, for wrappers, and as IImanageService). The host registers the
/// UI pieces (auth browser, confirmer, UI pump, policy, token store, config, endpoint provider, dialog tools).
/// </summary>
public sealed class ImanageModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        container.RegisterSingleton<IImanageOAuthClient, ImanageOAuthClient>();
        container.RegisterSingleton<IImanageTokenManager, ImanageTokenManager>();
        container.RegisterSingleton<IImanageLibraryEndpointResolver, InMemoryLibraryEndpointResolver>();
        container.RegisterSingleton<ImanageSessionFactory>();
        container.RegisterSingleton<ImanageRestClient>();
        container.RegisterSingleton<ImanageService>();
    }
}
