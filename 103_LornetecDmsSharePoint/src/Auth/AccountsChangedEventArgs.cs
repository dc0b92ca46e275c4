namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Event arguments for account change notifications.
    /// </summary>
    public sealed class AccountsChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="accounts">The updated account list.</param>
        public AccountsChangedEventArgs(System.Collections.Generic.IReadOnlyList<AccountInfo> accounts)
        {
            // The list is kept as passed, without a copy, so handlers see whatever the raiser
            // supplied; a null list is not rejected here.
            Accounts = accounts;
        }

        /// <summary>
        /// Gets the updated account list.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<AccountInfo> Accounts { get; }
    }
}
