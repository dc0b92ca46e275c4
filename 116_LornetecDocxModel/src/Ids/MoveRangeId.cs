/*
 * Wraps a move-range identifier string; ToString returns the raw id.
 */
namespace Lornetec.Docx.Model.Ids;

public sealed record MoveRangeId(string Id)
{
	public string Id { get; init; } = Id;
	public static MoveRangeId From(string id) => new (id);
	public override string ToString() => Id;
}
