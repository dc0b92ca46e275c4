/*
 * Gates an inner NetDocuments session behind the NetDocsEnabled feature flag: when it is off, the
 * actions return without calling the inner session and the value properties return null or false.
 * The flag's Value is read on every call, so the gate follows its current value rather than the
 * value at construction.
 */
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms.NetDocuments;

namespace Lornetec.CompareTool.NetDocs;

/// <summary>
/// Wrapper around NetDocsSession that adds feature flag checks.
/// This ensures NetDocs operations are no-ops when the feature is disabled.
/// </summary>
public class NetDocsSessionWrapper : INetDocsSession
{
    private readonly NetDocsSession _inner;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    
    public NetDocsSessionWrapper(NetDocsSession netDocsSession, IDesktopSettingsProvider desktopSettingsProvider)
    {
        _inner = netDocsSession;
        _desktopSettingsProvider = desktopSettingsProvider;
    }
    
    /// <summary>
    /// Checks if NetDocs feature is enabled.
    /// </summary>
    public bool IsEnabled => FeatureConfigurationRegistry.NetDocsEnabled.Value;
    
    public void Initialize()
    {
        if (!IsEnabled)
        {
            // Return early without initializing
            return;
        }
        
        _inner.Initialize();
    }
    
    public void Login()
    {
        if (!IsEnabled)
        {
            return;
        }
        
        _inner.Login();
    }
    
    public void ForceTokenRefresh()
    {
        if (!IsEnabled)
        {
            return;
        }
        
        _inner.ForceTokenRefresh();
    }
    
    public string? UserName
    {
        get
        {
            if (!IsEnabled)
            {
                return null;
            }
            
            return _inner.UserName;
        }
    }

    /// <summary>
    /// Not gated by the flag; it reports the desktop check-in setting whether or not NetDocs is
    /// enabled.
    /// </summary>
    public bool CheckIn => _desktopSettingsProvider.NetDocsCheckInOn;

    public Dms.NetDocuments.Models.NetDocumentApiRegionCode? Region
    {
        get
        {
            if (!IsEnabled)
            {
                return null;
            }

            return _inner.Region;
        }
    }

    public string? AccessToken
    {
        get
        {
            if (!IsEnabled)
            {
                return null;
            }
            
            return _inner.AccessToken;
        }
    }
    
    /// <summary>
    /// The &amp;&amp; short-circuits, so the inner session is not queried while the feature is off.
    /// </summary>
    public bool HasCachedLogin => IsEnabled && _inner.HasCachedLogin;
}
