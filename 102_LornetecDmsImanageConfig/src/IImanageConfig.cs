namespace Lornetec.Dms.Imanage.Config
{
    /// <summary>
    /// Exposes client settings only; endpoint addresses come from the endpoint store and provider
    /// instead.
    /// </summary>
    public interface IImanageConfig
    {
        /// <summary>
        /// The custom iManage client ID (GUID) used for OAuth 2.0 authentication.
        /// </summary>
        string ClientId { get; }

        /// <summary>
        /// Whether to persist the OAuth session cache to disk between sessions.
        /// </summary>
        bool UsePersistentSessionCache { get; }
    }
}
