using log4net;

using NetDocuments.Client.COM;
using NetDocuments.Client.COM.Interfaces;

using System.Globalization;
using System.Text;

namespace Lornetec.Dms.NetDocuments.NdItems;

/// <summary>
/// Implements common properties and methods for AuthorizationContextMethodExecutor classes.
/// </summary>
public abstract class BaseAuthorizationContextMethodExecutor : ExtensibilityExecutorBase
{
    #region Fields
    private static readonly ILog Log =
        LogManager.GetLogger(typeof(BaseAuthorizationContextMethodExecutor));
    #endregion

    #region Input properties
    private ILoginResult? m_loginResult;
    #endregion

    #region Output properties

    public ILoginResult? LoginResult
    {
        get => m_loginResult;
        set => m_loginResult = value;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Performs common login process.
    /// </summary>
    /// <param name="title">Title of the provider</param>
    /// <param name="clientId">Identifier of the client</param>
    /// <param name="clientSecret">Client secret</param>
    /// <param name="parentWindowHandle">Parent window's handler</param>
    /// <param name="raiseEvent">Value that indicates whether to initialize binding.</param>
    public abstract void SendLoginRequest(string title, string clientId,
        string clientSecret, int? parentWindowHandle, bool raiseEvent);

    /// <summary>
    /// Assigns values to output properties according to results.
    /// </summary>
    protected void PopulateLoginResult(ILoginResult result)
    {
        var operatorResultData = new StringBuilder();
        // The raw COM result code is cast to ExtensibilityResult so it logs as a name and can be
        // passed to the status check.
        var resultValue = (ExtensibilityResult)result.Result;

        operatorResultData.AppendLine("NdLoginResult:");
        operatorResultData.AppendLine(
            CultureInfo.InvariantCulture, $"Result - {resultValue}");
        operatorResultData.AppendLine(
            CultureInfo.InvariantCulture, $"LoginId - {result.LoginId}");
        operatorResultData.AppendLine(
            CultureInfo.InvariantCulture, $"UserName - {result.UserName}");
        // Tokens are masked so debug logs never contain credentials.
        operatorResultData.AppendLine("RefreshToken - <hidden>");
        operatorResultData.AppendLine("AccessToken - <hidden>");
        operatorResultData.AppendLine(
            CultureInfo.InvariantCulture, $"ExpirationDate - {result.ExpirationDate}");

        Log.Debug($"The OperationResult is {operatorResultData}");

        string? info = "LoginId: " + result.LoginId +
            ", UserName: " + result.UserName;
        // LoginResult is set only after this check returns, so a failing status leaves the
        // previous value in place.
        NetDocumentsHelper.EnsureSuccessStatusCode(resultValue, info);

        LoginResult = result;
    }
    #endregion
}
