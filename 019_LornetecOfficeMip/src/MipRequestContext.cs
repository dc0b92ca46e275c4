using System.Diagnostics.CodeAnalysis;
using Lornetec.Identity;

namespace Lornetec.Office.Mip;

/// <summary>
/// Per-request context passed into the MIP services. Carries the per-user authentication and
/// scratch directory so the services do not need lookups per call.
/// </summary>
public sealed record MipRequestContext
{
    /// <summary>
    /// Per-user auth context (Microsoft Entra ID token).
    /// </summary>
    public required IdentityAuthContext Auth { get; init; }

    /// <summary>
    /// Per-user temporary directory used to hold files extracted during a MIP operation.
    /// </summary>
    public required string TargetDirectory { get; init; }
}
