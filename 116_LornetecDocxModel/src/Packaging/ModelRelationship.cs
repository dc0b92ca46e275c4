namespace Lornetec.Docx.Model.Packaging;

/// <summary>
///   An immutable relationship entry from OPC relationship parts.
/// </summary>
/// <param name="Source">The part that owns the relationship.</param>
/// <param name="Id">Relationship identifier (for example <c>rId12</c>).</param>
/// <param name="RelationshipType">Relationship type URI.</param>
/// <param name="TargetMode">Target locality mode.</param>
/// <param name="Target">The raw relationship target string.</param>
/// <param name="ExternalUri">
///   Non-null when target URI points outside the package (for example external link).
/// </param>
/// <param name="TargetPart">
///   Optional model-part context when the relationship resolves to an in-package part.
/// </param>
public sealed record ModelRelationship(
    IModelPartContext Source,
    string Id,
    string RelationshipType,
    ModelRelationshipTargetMode TargetMode,
    string Target,
    Uri? ExternalUri,
    IModelPartContext? TargetPart)
{
    /// <summary>
    ///   The effective target value used by consumers.
    /// </summary>
    public string TargetText => ExternalUri?.OriginalString ?? Target;
}
