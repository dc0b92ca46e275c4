namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Microsoft Graph scopes that the DMS connector requests on every MSAL
    /// token acquisition. All three scopes must be declared on the Azure App
    /// Registration and consented in the connecting tenant.
    ///
    /// <list type="bullet">
    /// <item><description>
    /// <c>Sites.Read.All</c> — read access to tenant SharePoint sites and
    /// document libraries.
    /// </description></item>
    /// <item><description>
    /// <c>Files.ReadWrite.All</c> — required to download files anywhere in the
    /// tenant via <c>GET /drives/{driveId}/items/{itemId}/content</c>.
    /// </description></item>
    /// <item><description>
    /// <c>User.Read</c> — provides identity claims for the signed-in user.
    /// Standard MSAL convention to include this alongside any data scope.
    /// </description></item>
    /// </list>
    /// </summary>
    public static class SharePointScopes
    {
        /// <summary>
        /// Every acquisition asks for all three scopes, so removing one from the app registration
        /// or tenant consent makes token requests fail.
        /// </summary>
        public static readonly string[] Default = { "Files.ReadWrite.All", "User.Read", "Sites.Read.All" };
    }
}
