/*
 * Gives read access to an attribute, its owning element and its neighbouring attributes through
 * getters only; Clone returns a separate, editable XAttribute.
 */
namespace Lornetec.Xml;

/// <summary>
/// Read-only view of an attribute.
/// </summary>
public interface IReadOnlyXAttribute
{
    XName Name { get; }

    string Value { get; }

    IReadOnlyXElement? Parent { get; }

    bool IsNamespaceDeclaration { get; }

    IReadOnlyXAttribute? NextAttribute { get; }

    IReadOnlyXAttribute? PreviousAttribute { get; }

    XAttribute Clone();
}
