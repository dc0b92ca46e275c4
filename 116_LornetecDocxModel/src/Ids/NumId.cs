/*
 * Wraps a numbering identifier string, created by From and printed as the raw id.
 */
#nullable enable
namespace Lornetec.Docx.Model.Ids;

public sealed record NumId(string Id) 
{
    public string Id { get; init; } = Id;
    public static NumId From(string id) => new (id);
    public override string ToString() => Id;
}
