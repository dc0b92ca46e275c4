namespace Lornetec.Dms.Imanage.Auth {
    // Policy Interface for the OAuth2 (Open authorization)
    public interface IImanageOAuthPolicy {
        /// <summary>
        /// Chooses the system browser over an embedded one for sign-in.
        /// </summary>
        bool UseSystemBrowserForSignin { get; }
        /// <summary>
        /// Settable so a user's choice to skip the confirmation can be remembered.
        /// </summary>
        bool SkipSystemBrowserConfirm { get; set; }
    }
}
