/*
 * Reads the NetDocs OAuth client id and secret for an API region through a setting-lookup delegate
 * supplied by the caller. A region is turned into a key prefix, and the prefix is turned into the
 * final key. Any missing or blank setting throws, so callers never get back an empty credential.
 */
using System;
using Lornetec.Dms.NetDocuments.Models;
using JetBrains.Annotations;

namespace Lornetec.Dms.NetDocuments;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public sealed class NetDocsConfig : INetDocsConfig
{
    private readonly Func<string, string> getSetting;
    
    public NetDocsConfig(Func<string, string> getSetting) 
    {
        // The delegate is required because every lookup goes through it; a null is rejected here
        // rather than on first use.
        this.getSetting = getSetting ?? throw new ArgumentNullException(nameof(getSetting));
    }
    
    /// <summary>
    /// The result is declared nullable, but it is never null, because GetRequiredSetting throws
    /// instead.
    /// </summary>
    public string? GetClientId(NetDocumentApiRegionCode region) 
        => GetRequiredSetting(ClientIdSettingKey(Region(region)));

    public string? GetClientSecret(NetDocumentApiRegionCode region) 
        => GetRequiredSetting(SecretSettingKey(Region(region)));

    private string GetRequiredSetting(string key) 
    {
        string? value = this.getSetting(key);
        // Whitespace-only values count as missing, so the exception names the exact key to add.
        if (string.IsNullOrWhiteSpace(value)) 
        {
            throw new InvalidOperationException($"Missing AppSetting '{key}'"); 
        }
        
        return value!;
    }

    // Setting keys are built from the region, e.g. "NetDocs<region>ClientId" and "NetDocs<region>ClientSecret".

    public static string ClientIdSettingKey(string coreRegionKey) 
        => coreRegionKey + "ClientId";

    public static string SecretSettingKey(string coreRegionKey) 
        => coreRegionKey + "ClientSecret";

    private static string Region(NetDocumentApiRegionCode region) 
        => $"NetDocs{region}";
}
