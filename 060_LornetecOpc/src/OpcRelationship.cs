namespace Lornetec.Opc;

/// <summary>
/// An immutable relationship from a source to an internal part or external
/// URI.
/// </summary>
public sealed record OpcRelationship
{
    /// <summary>
    /// Internal so that every instance comes from the relationship parser and therefore carries a
    /// resolved part name or external URI consistent with its target mode.
    /// </summary>
    internal OpcRelationship(
        OpcRelationshipSource source,
        string id,
        string relationshipType,
        OpcTargetMode targetMode,
        string serializedTarget,
        OpcPartName? resolvedPartName,
        Uri? externalUri)
    {
        Source = source;
        Id = id;
        RelationshipType = relationshipType;
        TargetMode = targetMode;
        SerializedTarget = serializedTarget;
        ResolvedPartName = resolvedPartName;
        ExternalUri = externalUri;
    }

    /// <summary>
    /// Relationship-part source.
    /// </summary>
    public OpcRelationshipSource Source { get; }

    /// <summary>
    /// Relationship ID.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Relationship type URI.
    /// </summary>
    public string RelationshipType { get; }

    /// <summary>
    /// Parsed target mode.
    /// </summary>
    public OpcTargetMode TargetMode { get; }

    /// <summary>
    /// Exact target attribute value.
    /// </summary>
    public string SerializedTarget { get; }

    /// <summary>
    /// Canonical resolved part name, or <see langword="null"/> for an external
    /// target.
    /// </summary>
    public OpcPartName? ResolvedPartName { get; }

    /// <summary>
    /// External target URI when <see cref="TargetMode"/> is external and the
    /// target is a valid URI.
    /// </summary>
    public Uri? ExternalUri { get; }

    /// <summary>
    /// Exact target text: <see cref="ExternalUri"/> original string when
    /// available, otherwise <see cref="SerializedTarget"/>.
    /// </summary>
    public string TargetText => ExternalUri?.OriginalString ?? SerializedTarget;

    /// <summary>
    /// Whether the relationship type equals <paramref name="expected"/> or
    /// ends with the same final path segment.
    /// </summary>
    public bool TypeMatches(string expected) =>
        RelationshipType.Equals(expected, StringComparison.Ordinal) ||
        RelationshipType.EndsWith(
            "/" + expected.Substring(expected.LastIndexOf('/') + 1),
            StringComparison.Ordinal);
}
