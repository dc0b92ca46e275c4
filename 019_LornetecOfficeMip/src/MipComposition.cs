using System;
using Lornetec.Identity;

namespace Lornetec.Office.Mip
{
    /// <summary>
    /// Composition roots for the MIP layer, so the single call site switches on one
    /// method rather than one per type.
    /// </summary>
    /// <remarks>
    /// Coordinator first, decrypt service second: the service borrows the coordinator, so
    /// the two never hold competing sign-in state.
    /// </remarks>
    public static class MipComposition
    {
        /// <summary>
        /// The identity layer's coordinator, for MIP.
        /// </summary>
        public static IAuthCoordinator CreateAuthCoordinator(Func<string> clientId, Func<string> authority)
        {
            // Both delegates are passed through unevaluated, so the client id and authority are
            // resolved only when the profile reads them.
            return new AuthCoordinator(MipIdentityProfile.Create(clientId, authority));
        }

        /// <summary>
        /// The managed MIP SDK behind <see cref="IMipDecryptService"/>, sharing
        /// <paramref name="auth"/> with whatever else in the app asks Entra.
        /// </summary>
        /// <param name="auth">
        /// The coordinator to borrow. Owned by the caller.
        /// </param>
        /// <param name="clientId">
        /// The client id MIP signs in as; an empty value leaves no override.
        /// </param>
        /// <param name="dataDirectory">
        /// The directory handed to the decrypt service.
        /// </param>
        public static IMipDecryptService CreateDecryptService(IAuthCoordinator auth, string clientId, string dataDirectory)
        {
            // A whitespace-only client id also counts as empty, so MIP keeps its default client
            // id.
            var options = new MipOptions { ClientIdOverride = string.IsNullOrWhiteSpace(clientId) ? null : clientId };
            // The service receives the caller's coordinator rather than building one, so it shares
            // the app's sign-in state and leaves disposal to the caller.
            return new MipDecryptService(auth, options, dataDirectory);
        }
    }
}
