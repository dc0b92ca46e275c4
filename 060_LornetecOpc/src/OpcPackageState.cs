/*
 * Holds edits layered over an OpcPackageBase: replaced content types, per-part byte mutations and
 * relationship sets. Queries merge these edits with the base's entry maps without changing the
 * base.
 */
namespace Lornetec.Opc;

internal sealed class OpcPackageState
{
    internal OpcPackageState(
        OpcContentTypesState contentTypes,
        Dictionary<OpcPartName, byte[]?>? partMutations = null,
        Dictionary<OpcRelationshipSource, OpcRelationshipSet>? relationshipSets = null)
    {
        this.ContentTypes = contentTypes;
        this.PartMutations = partMutations ?? [];
        this.RelationshipSets = relationshipSets ?? [];
    }

    internal OpcContentTypesState ContentTypes { get; set; }

    /// <summary>
    /// A null value marks a deleted part; a non-null value adds or replaces it.
    /// </summary>
    internal Dictionary<OpcPartName, byte[]?> PartMutations { get; }

    internal Dictionary<OpcRelationshipSource, OpcRelationshipSet> RelationshipSets { get; }

    /// <summary>
    /// Copies both dictionaries so edits to the clone do not affect this state; the byte arrays and
    /// content-types object are not duplicated.
    /// </summary>
    internal OpcPackageState Clone()
        => new(
            this.ContentTypes,
            new Dictionary<OpcPartName, byte[]?>(this.PartMutations),
            new Dictionary<OpcRelationshipSource, OpcRelationshipSet>(this.RelationshipSets));

    internal IEnumerable<OpcPartName> EffectivePartNames(OpcPackageBase packageBase)
    {
        var names = new HashSet<OpcPartName>(packageBase.Entries.Keys);
        foreach (var (name, bytes) in this.PartMutations)
        {
            if (bytes is null)
            {
                names.Remove(name);
            }
            else
            {
                names.Add(name);
            }
        }

        return names;
    }

    /// <summary>
    /// A mutation entry overrides the base: a null value means the part is absent even if the
    /// archive holds it.
    /// </summary>
    internal bool PartExists(OpcPackageBase packageBase, OpcPartName name)
        => this.PartMutations.TryGetValue(name, out var bytes)
            ? bytes is not null
            : packageBase.Entries.ContainsKey(name);

    internal IEnumerable<OpcRelationshipSource> AllRelationshipSources(OpcPackageBase packageBase)
    {
        var sources = new HashSet<OpcRelationshipSource>(packageBase.RelationshipEntries.Keys);
        sources.UnionWith(this.RelationshipSets.Keys);
        return sources;
    }
}
