using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
/// Result of a <c>resolve</c> request: the tokens we staged with their
/// files, and the tokens we did not.
/// </summary>
public record ResolveResult(
    IReadOnlyList<StagedFileDto> Resolved,
    IReadOnlyList<FailedToken> Failed)
{
    /// <summary>Result with no resolved and no failed tokens.</summary>
    public static ResolveResult Empty { get; } =
        new(Array.Empty<StagedFileDto>(), Array.Empty<FailedToken>());
}

/// <summary>
/// One token that <c>resolve</c> could not stage, with the cause.
/// </summary>
/// <param name="Token">Token as requested.</param>
/// <param name="Reason">Loss or failure reason.</param>
public record FailedToken(string Token, string Reason);
