namespace Lornetec.Dms.Imanage.Sessions;

/// <summary>
/// Represents an active iManage session backed by OAuth tokens.
/// Obtain via <see cref="ImanageSessionFactory.CreateSession"/> or <see cref="ImanageSessionFactory.TryCreateSessionSilent"/>.
/// </summary>
internal sealed class ImanageOAuthSession : IImanageSession
{
    public string EndpointUrl { get; }
    public string ClientId { get; }
    public string UserIdentity { get; }
    public bool Connected { get; internal set; }

    public ImanageOAuthSession(string endpointUrl, string clientId, string userIdentity)
    {
        EndpointUrl = endpointUrl;
        ClientId = clientId;
        UserIdentity = userIdentity;
        // Only built after an access token was obtained, so it starts connected.
        Connected = true;
    }

    /// <summary>
    /// Only clears the flag. Stored tokens stay, so a later silent session can reuse them.
    /// </summary>
    public void Dispose()
    {
        // Tokens are in the token store; no server-side session to invalidate.
        Connected = false;
    }
}
