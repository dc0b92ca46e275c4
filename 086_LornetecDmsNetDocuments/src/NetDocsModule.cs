/*
 * Registers every NetDocs service as a container singleton, so one HttpClient, session and
 * resolver are shared by all callers; the edit-date provider is resolved through its interface.
 */
using System.Net.Http;
using Lornetec.Dms.NetDocuments.Api;
using Lornetec.Ioc;

namespace Lornetec.Dms.NetDocuments;

public class NetDocsModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        container.RegisterSingleton<HttpClient>();

        container.RegisterSingleton<NetDocsSession>();
        container.RegisterSingleton<NetDocsService>();

        container.RegisterSingleton<NetDocsApiV1Documents>();
        container.RegisterSingleton<NetDocsApiV2Documents>();

        container.RegisterSingleton<NetDocsPathResolver>();
        
        container.RegisterSingleton<IServerEditDateProvider, NetDocsServerEditDateProvider>();
    }
}
