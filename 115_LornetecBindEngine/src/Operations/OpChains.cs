using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// One definition of an operation's content chain, over both the wire type
/// (<see cref="ScopeRefDto"/>: scope/bundleId/documentId/sourceVersion/page) and plain scope values,
/// together with the stable grouping key of a chain.
/// </summary>
internal static class OpChains
{
    /// <summary>Project a scope value's defining fields into its wire <see cref="ScopeRefDto"/>.</summary>
    public static ScopeRefDto ChainOf(string scope, string? bundleId, string? documentId, int? sourceVersion, int? page) =>
        scope switch
        {
            "page" => new ScopeRefDto { Scope = OperationScope.Page, DocumentId = documentId, SourceVersion = sourceVersion, Page = page },
            "document" => new ScopeRefDto { Scope = OperationScope.Document, DocumentId = documentId },
            "bundle" => new ScopeRefDto { Scope = OperationScope.Bundle, BundleId = bundleId },
            _ => new ScopeRefDto { Scope = OperationScope.Matter },
        };

    /// <summary>The stable grouping key of a <see cref="ScopeRefDto"/>.</summary>
    public static string Key(ScopeRefDto chain) => chain.Scope switch
    {
        OperationScope.Page => $"page:{chain.DocumentId}@{chain.SourceVersion}#{chain.Page}",
        OperationScope.Document => $"document:{chain.DocumentId}",
        OperationScope.Bundle => $"bundle:{chain.BundleId}",
        _ => "matter",
    };

    /// <summary>The same key straight off a scope value's fields - matches <see cref="Key(ScopeRefDto)"/>.</summary>
    public static string Key(
        string scope,
        string? bundleId,
        string? documentId,
        int? sourceVersion,
        int? page) =>
        scope switch
        {
            "page" => $"page:{documentId}@{sourceVersion}#{page}",
            "document" => $"document:{documentId}",
            "bundle" => $"bundle:{bundleId}",
            _ => "matter",
        };
}
