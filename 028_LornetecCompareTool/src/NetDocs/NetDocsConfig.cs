/*
 * Reads per-region client credentials from the application's appSettings and returns null when a
 * key is absent. Each key is "NetDocs" plus the region enum's name plus "ClientId" or
 * "ClientSecret".
 */
using System.Configuration;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.NetDocuments.Models;

namespace Lornetec.CompareTool.NetDocs;

public class NetDocsConfig : INetDocsConfig
{
    public string? GetClientSecret(NetDocumentApiRegionCode region) =>
        ConfigurationManager.AppSettings[SecretSettingKey(CoreRegionKey(region))];

    public string? GetClientId(NetDocumentApiRegionCode region) =>
        ConfigurationManager.AppSettings[ClientIdSettingKey(CoreRegionKey(region))];

    /// <summary>
    /// Public and static so that other code can build exactly the same setting names without
    /// needing an instance.
    /// </summary>
    public static string ClientIdSettingKey(string coreRegionKey) => coreRegionKey + "ClientId";
    public static string SecretSettingKey(string coreRegionKey) => coreRegionKey + "ClientSecret";

    static string CoreRegionKey(NetDocumentApiRegionCode region) => $"NetDocs{region}";
}
