using System;

namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Controls interactive sign-in operations and provides event notifications.
    /// </summary>
    public interface IInteractiveSignInController
    {
        /// <summary>
        /// Cancels any in-progress interactive authentication operation.
        /// </summary>
        void CancelInteractive();

        /// <summary>
        /// Raised when the interactive authentication state changes.
        /// </summary>
        event Action<bool>? InteractiveInFlightChanged;
    }
}
