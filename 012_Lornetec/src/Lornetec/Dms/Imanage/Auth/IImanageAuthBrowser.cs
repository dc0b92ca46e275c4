namespace Lornetec.Dms.Imanage.Auth {
    /// <summary>
    /// Runs the interactive sign-in step in a browser.
    /// </summary>
    public interface IImanageAuthBrowser {
        // Runs the browser-based OAuth flow and returns (authorizationCode, redirectUri, codeVerifier)
        (string code, string codeVerifier, string redirectUri) Run(string endpointUrl, string clientId);
    }
}
