using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A paired-child token that represents a bookmark spanning a range of tokens in the
/// document's sequence.
/// </summary>
internal sealed record BookmarkToken : Token
{
    private readonly string name;

    /// <summary>
    /// A bookmark is a plain token rather than a container. The range it spans is given by its
    /// position in the sequence, not by child tokens.
    /// </summary>
    public BookmarkToken(TokenId Id, TokenId ParentId, string Name, Revision? Revision)
        : base(Id, TokenType.Bookmark, ParentId: ParentId, Revision: Revision)
    {
        name = Name;
    }

    public string Name
    {
        get => name;
        init => name = value;
    }

    /// <summary>
    /// This prints a short form such as "Bookmark(name)". It is not the record-generated layout.
    /// </summary>
    public override string ToString() => $"{Type}({Name})";
}
