namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// A single lexed token of a filename (base name) segmentation: its text plus bounded classification.
/// </summary>
/// <param name="Ordinal">
/// The token's position in a succession only — version ordinal for Version/Revision/Date/
/// SemVer tokens, numeric value for Year/Number, signed order value for OrderWord. Null for
/// identity tokens (Word/Mixed/Id/Hash): identity tokens identify shared history, they do not
/// position within it.
/// </param>

public readonly record struct FileNameToken(string Text, TokenType Type, long? Ordinal = null, bool IsAmbiguous = false)
{
    /// <summary>Tokens expected to stay in the shared identity tier across a succession.</summary>
    public static readonly IReadOnlySet<TokenType> IdentityTypes = new HashSet<TokenType>
    {
        TokenType.Word, TokenType.Mixed, TokenType.Id, TokenType.Hash,
    };

    /// <summary>Tokens classified as order markers.</summary>
    public static readonly IReadOnlySet<TokenType> OrderTypes = new HashSet<TokenType>
    {
        TokenType.Version, TokenType.VersionFinal, TokenType.Revision, TokenType.Date, TokenType.SemVer,
        TokenType.Year, TokenType.Number, TokenType.OrderWord, TokenType.CopySuffix,
        TokenType.DmsTagVersion,
    };

    /// <summary>
    /// Identity and order sets are disjoint; DmsNumber belongs to neither, so both properties are
    /// false for it.
    /// </summary>
    public bool IsIdentity => IdentityTypes.Contains(Type);
    /// <summary>
    /// CopySuffix and DmsTagVersion count as order tokens even though they are appended after all
    /// stem tokens.
    /// </summary>
    public bool IsOrder => OrderTypes.Contains(Type);
}
