/*
 * Models a run break as a token whose kind is one of four change-list break types. It renders that
 * kind as a visible glyph plus a newline for text output, and extends the record printing so the
 * kind appears alongside the base members.
 */
using Lornetec.Docx.Model.Content;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A run content token that represents a line, page, column or paragraph break.
/// </summary>
internal sealed record BreakToken : RunContentToken
{
    private readonly ChangeListBreakType breakType;

    public BreakToken(TokenId Id, TokenId ParentId, ChangeListBreakType BreakType, Revision? Revision)
        : base(Id, TokenType.Break, ParentId: ParentId, Revision: Revision)
    {
        breakType = BreakType;
    }


    public ChangeListBreakType BreakType
    {
        get => breakType;
        init => breakType = value;
    }

    /// <summary>
    /// Each kind maps to a distinct glyph ending in a newline; for example, Paragraph gives "¶\n".
    /// Any other enum value throws ArgumentOutOfRangeException.
    /// </summary>
    public override string AsText()
    {
        return BreakType switch
        {
            ChangeListBreakType.Line => "↲\n",
            ChangeListBreakType.Page => "↡\n",
            ChangeListBreakType.Column => "⦚\n",
            ChangeListBreakType.Paragraph => "¶\n",
            _ => throw new ArgumentOutOfRangeException(nameof(BreakType))
        };
    }

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("BreakToken");
        builder.Append(" { ");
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
        // The comma is written only if the base wrote members, so the output reads like
        // "BreakToken { ..., BreakType = Page }" with no stray separator.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append(nameof(BreakType));
        builder.Append(" = ");
        builder.Append(BreakType.ToString());
        return true;
    }
}
