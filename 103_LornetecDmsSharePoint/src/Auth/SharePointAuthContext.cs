using System;

namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Reasons for authentication failure.
    /// </summary>
    public enum AuthFailureReason
    {
        /// <summary>
        /// No cached account and interactive authentication is not permitted.
        /// </summary>
        NoCachedAccount,

        /// <summary>
        /// Interactive authentication failed.
        /// </summary>
        InteractiveFailed,

        /// <summary>
        /// Windows Account Manager broker unavailable and interactive fallback failed.
        /// </summary>
        BrokerUnavailable,

        /// <summary>
        /// Network error during authentication.
        /// </summary>
        NetworkError,

        /// <summary>
        /// Conditional Access requiring step-up authentication.
        /// </summary>
        ClaimsChallengeRequired,

        /// <summary>
        /// Consumer Microsoft account is not supported for this SharePoint API authentication.
        /// </summary>
        ConsumerMsaNotSupported,

        /// <summary>
        /// Unknown authentication failure.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Context information for authentication operations.
    /// </summary>
    public sealed record SharePointAuthContext
    {
        /// <summary>
        /// Parent window handle for interactive authentication. Use <see cref="NativeMethods.GetForegroundWindow"/>
        /// when authentication is initiated by user action. Use desktop window or GetConsoleWindow() for background/service calls.
        /// </summary>
        public required IntPtr ParentWindowHandle { get; init; }

        /// <summary>
        /// Whether interactive UI (UAC, credential prompts, sign-in) is permitted for this call.
        /// </summary>
        public required bool AllowInteractive { get; init; }

        /// <summary>
        /// Conditional Access claims challenge if present; forwarded to MSAL's WithClaims().
        /// </summary>
        public string? ClaimsChallenge { get; init; }

        /// <summary>
        /// Preferred account by its HomeAccountId.
        /// </summary>
        public string? PreferredAccountHomeId { get; init; }

        /// <summary>
        /// Whether to force account picker prompt.
        /// </summary>
        public bool ForceAccountPicker { get; init; }

        /// <summary>
        /// Whether the operation was initiated by an explicit user action (e.g. clicking an upload button).
        /// When true, the coordinator treats AcquireTokenSilent failures as re-auth-needed
        /// rather than transient timeouts and prompts interactively.
        /// </summary>
        public bool UserInitiated { get; init; }

        /// <summary>
        /// Creates a context for background authentication without interactive UI.
        /// </summary>
        public static SharePointAuthContext Background(IntPtr foreground) =>
            new() { ParentWindowHandle = foreground, AllowInteractive = false };

        /// <summary>
        /// Creates a context for interactive authentication with user-initiated intent.
        /// </summary>
        public static SharePointAuthContext Interactive(IntPtr parent) =>
            new() { ParentWindowHandle = parent, AllowInteractive = true, UserInitiated = true };
    }
}
