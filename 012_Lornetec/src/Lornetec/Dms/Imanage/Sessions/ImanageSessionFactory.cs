/*
 * Builds OAuth-backed iManage sessions for a given server URL. CreateSession first tries
 * TryCreateSessionSilent, which asks the token manager for a valid access token. Only if that
 * fails does it run the interactive browser login and store the returned token bundle in the token
 * manager. Both paths end in BuildSession, which looks up the user identity and wraps server,
 * client ID and identity in a new session. Token state lives in the injected token manager, keyed
 * by server URL and client ID, not in the factory.
 */
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Config;
using log4net;

namespace Lornetec.Dms.Imanage.Sessions;

/// <summary>
/// Creates <see cref="IImanageSession"/> instances backed by OAuth token management.
/// Register as a singleton so token state is shared across calls.
/// </summary>
public sealed class ImanageSessionFactory
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ImanageSessionFactory));

    private readonly IImanageOAuthClient _oauth;
    private readonly IImanageTokenManager _tokenManager;

    public ImanageSessionFactory(IImanageOAuthClient oauthClient, IImanageTokenManager tokenManager)
    {
        _oauth = oauthClient;
        _tokenManager = tokenManager;
    }

    internal ImanageResponse<IImanageSession> CreateSession(IImanageConfig config, string serverUrl)
    {
        var clientId = config.ClientId;

        // 1. Try silent refresh from stored refresh token.
        var silent = TryCreateSessionSilent(config, serverUrl);
        // Any failure from the silent path falls through to interactive login, whatever its
        // reason, and its message is dropped.
        if (silent is ImanageSuccess<IImanageSession>)
        {
            return silent;
        }

        // 2. No cached token — start interactive browser flow.
        Logger.Info("iManage: starting interactive OAuth login...");
        var authResult = _oauth.InteractiveLogin(serverUrl, clientId);

        if (authResult is not ImanageSuccess<ImanageTokenBundle> authSuccess)
        {
            var authFailMsg = (authResult as ImanageFailure<ImanageTokenBundle>)?.ErrorMessage ?? "Login failed.";
            Logger.Warn($"iManage interactive login failed: {authFailMsg}");
            return ImanageResponse.Failure<IImanageSession>(authFailMsg);
        }

        // Tokens are stored before the session is built, so later silent calls for the same server
        // and client ID can find them.
        _tokenManager.SetTokenBundle(serverUrl, clientId, authSuccess.Result);
        Logger.Info("iManage: interactive login succeeded, tokens stored.");

        return BuildSession(serverUrl, clientId, authSuccess.Result.AccessToken);
    }

    internal ImanageResponse<IImanageSession> TryCreateSessionSilent(IImanageConfig config, string serverUrl)
    {
        var clientId = config.ClientId;

        var tokenResult = _tokenManager.GetValidAccessToken(serverUrl, clientId);
        if (tokenResult is ImanageSuccess<string> tokenSuccess)
        {
            Logger.Info("iManage: connected using stored refresh token.");
            return BuildSession(serverUrl, clientId, tokenSuccess.Result);
        }

        // Uses the token manager's message when it returned a failure, otherwise a generic one.
        return ImanageResponse.Failure<IImanageSession>((tokenResult as ImanageFailure<string>)?.ErrorMessage ?? "No cached iManage credentials.");
    }

    private ImanageResponse<IImanageSession> BuildSession(string serverUrl, string clientId, string accessToken)
    {
        var userIdentity = _oauth.GetUserIdentity(serverUrl, accessToken);

        // A blank identity is only logged, and the session is still returned as a success.
        if (string.IsNullOrWhiteSpace(userIdentity))
        {
            Logger.Warn("iManage: connected but could not resolve user identity. Session will proceed without a display name.");
        }

        return ImanageResponse.Success<IImanageSession>(new ImanageOAuthSession(serverUrl, clientId, userIdentity));
    }
}
