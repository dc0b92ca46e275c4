using NetDocuments.Client.COM.Interfaces;

namespace Lornetec.Dms.NetDocuments.NdItems;

/// <summary>
/// Provides tool for execution methods of AuthorizationContext object which are related to login operation.
/// </summary>
public class AuthorizationContextMethodExecutor : BaseAuthorizationContextMethodExecutor
{
    private readonly IAuthorizationContext m_authorizationContext;

    public AuthorizationContextMethodExecutor(object loginCom)
    {
        m_authorizationContext = (IAuthorizationContext)loginCom;
    }

    /// <summary>
    /// Initiates the sending of login request and waits for its result.
    /// </summary>
    /// <param name="title">Title of the provider</param>
    /// <param name="clientId">Identifier of the client</param>
    /// <param name="clientSecret">Client secret</param>
    /// <param name="parentWindowHandle">Parent window's handler</param>
    /// <param name="raiseEvent">Value that indicates whether to initialize binding.</param>
    public override void SendLoginRequest(string title, string clientId,
        string clientSecret, int? parentWindowHandle, bool raiseEvent)
    {
        ExecuteMethod(
            () => m_authorizationContext.Login(
                title, clientId, clientSecret, parentWindowHandle, raiseEvent));

        // Login only starts the request; the result is read by polling afterwards.
        CheckResult();
    }

    private void CheckResult()
    {
        // Polls ResultReady every 50 ms for up to 60000 ms (about 1200 checks) and fails with
        // "Timeout exceeded." if it never becomes ready.
        Waiter.For(() => m_authorizationContext.CheckResult().ResultReady, TimeConstants.MAX_WAIT_TIME,
            "Timeout exceeded.", 50);

        // CheckResult is called again to take the result after readiness; the value seen by the
        // wait is not reused.
        var loginResult = m_authorizationContext.CheckResult();

        PopulateLoginResult(loginResult);
    }
}
