/*
 * Models a field as a container token that keeps its field type and anchor strings next to its
 * child tokens. It extends the record printing so those two strings appear after the base members.
 */
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A container token which represents a value in the document derived from an expression - i.e.
/// a Field. For example, a page number, a date, or a hyperlink.
/// </summary>
internal sealed record FieldToken : ContainerToken
{
    private readonly string fieldType;
    private readonly string anchor;

    /// <summary>
    /// The type is fixed to Field. The revision is passed on to the base, while Region is always
    /// null for fields.
    /// </summary>
    public FieldToken(TokenId Id,
        TokenId ParentId,
        string FieldType,
        string Anchor,
        ImmutableList<Token> ChildTokens,
        Revision? Revision)
        : base(Id,
            TokenType.Field,
            ParentId: ParentId,
            ChildTokens: ChildTokens,
            Revision: Revision,
            Region: null)
    {
        fieldType = FieldType;
        anchor = Anchor;
    }

    public string FieldType
    {
        get => fieldType;
        init => fieldType = value;
    }

    public string Anchor
    {
        get => anchor;
        init => anchor = value;
    }

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("FieldToken");
        builder.Append(" { ");
        // This override of PrintMembers always returns true, so a space always comes before the
        // closing brace.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    [SuppressMessage("ReSharper", "RedundantOverriddenMember")]
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        // FieldType and Anchor are always written in this order, separated by a comma, after any
        // base members and their own trailing comma.
        builder.Append(nameof(FieldType));
        builder.Append(" = ");
        builder.Append(FieldType);

        builder.Append(", ");
        builder.Append(nameof(Anchor));
        builder.Append(" = ");
        builder.Append(Anchor);
        return true;
    }
}
