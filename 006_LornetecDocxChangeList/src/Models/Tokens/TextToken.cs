/*
 * Holds a run of plain text as a revision-aware token, returning the raw text for display and
 * plain-text output.
 */
using Lornetec.Docx.Model.Content;
using System.Text;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

internal sealed record TextToken(
	TokenId Id,
	TokenId? ParentId,
	string Text,
	Revision? Revision
) : RunContentToken(Id, TokenType.Text, ParentId, Revision)
{
	public override string ToString() => Text;

	public override string AsText() => Text;

	protected override bool PrintMembers(StringBuilder builder)
	{
		// Adds the comma only when the base record printed members, so the list never starts with
		// a stray separator.
		if (base.PrintMembers(builder))
			builder.Append(", ");

		builder.Append("Text = ");
		builder.Append(Text);

		return true;
	}
}
