using Lornetec.Identity;
using Microsoft.InformationProtection.File;
namespace Lornetec.Office.Mip;

/// <summary>
/// The narrow set of engine operations the decrypt paths use. The production <see cref="MipOfficeEngine"/> implements
/// it, and tests substitute a fake engine. It is deliberately separate from <see cref="IMipDecryptService"/>, which
/// keeps its own consumer-facing shape.
/// </summary>
internal interface IMipEngineOperations : IDisposable
{
    string EngineAccount { get; }
    AccountInfo? BoundAccount { get; }
    /// <summary>
    /// BeginRequest and EndRequest bracket one request's auth context; OpenAsync calls belong
    /// between them.
    /// </summary>
    void BeginRequest(IdentityAuthContext auth, CancellationToken ct);
    void EndRequest();
    /// <summary>
    /// Returns the last recorded auth failure; the name suggests it is taken, so read it once per
    /// failed attempt.
    /// </summary>
    MipException TakeLastAuthFailure();
    /// <summary>
    /// The result is nullable, so callers must handle a null handler when no handler is returned.
    /// </summary>
    Task<IFileHandler?> OpenAsync(string fullPath, MipRequestContext ctx, CancellationToken ct);
}
