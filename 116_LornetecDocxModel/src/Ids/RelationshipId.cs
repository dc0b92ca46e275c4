/*
 * Wraps a relationship identifier string; ToString yields the raw id unchanged.
 */
namespace Lornetec.Docx.Model.Ids;

public sealed record RelationshipId(string Id)
{
    public string Id { get; init; } = Id;
    public static RelationshipId From(string id) => new (id);
    public override string ToString() => Id;
}
