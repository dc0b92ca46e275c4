/*
 * Contract for identifiers that expose a relationship id string.
 */
namespace Lornetec.Docx.Format.Ids;

public interface IRelationshipId
{
    string Id { get; }
}
