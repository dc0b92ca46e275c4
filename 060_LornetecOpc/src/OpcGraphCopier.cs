/*
 * Copies a relationship from one package into another as a single transaction. Work happens on a
 * clone of the destination, which is adopted only after every step succeeds and is disposed either
 * way. When the relationship points at an existing part of a different package, that part and
 * everything reachable through its relationships are imported, reusing identical parts and
 * renaming clashing ones, under a byte budget. Otherwise only the relationship is added, with its
 * target rewritten relative to the new source. The supplied relationship id is returned unchanged.
 */
namespace Lornetec.Opc;

internal static class OpcGraphCopier
{
    internal static string Copy(OpcPackage destinationPackage, OpcPackage sourcePackage,
        OpcRelationship sourceRelationship, OpcRelationshipSource destination,
        string destinationRelationshipId)
    {
        // All edits go to this clone; if any step throws, AdoptState is never reached.
        var target = destinationPackage.CloneForTransaction();
        try
        {
            // Within one package, or for a target that is not a part, nothing needs importing and
            // only the relationship is recreated.
            if (!ReferenceEquals(sourcePackage, destinationPackage) &&
                sourceRelationship.ResolvedPartName is { } sourcePartName)
            {
                // A missing root part fails the whole copy as DanglingRelationship, unlike missing
                // parts deeper in the graph.
                if (!sourcePackage.PartExists(sourcePartName))
                {
                    throw new OpcPackageException(OpcPackageError.DanglingRelationship,
                        "Relationship target does not exist", sourcePartName.Value);
                }

                // One counter covers the whole copy, limited by the destination's limits, so the
                // bytes of every source part read and every destination part compared count
                // against the same maximum.
                var traversal = new TraversalCounter(destinationPackage.Limits.MaxTraversalUncompressedBytes);
                var copyTarget = CopyClosure(target, sourcePackage, sourcePartName, traversal);
                // The new relationship is always Internal and points at wherever the root landed,
                // which may be a renamed part.
                target.AddRelationshipCore(destination, destinationRelationshipId,
                    sourceRelationship.RelationshipType,
                    destination.MakeRelativeTarget(copyTarget),
                    OpcTargetMode.Internal);
            }
            else
            {
                target.AddRelationshipCore(destination, destinationRelationshipId,
                    sourceRelationship.RelationshipType,
                    PreserveTarget(sourceRelationship, destination),
                    sourceRelationship.TargetMode);
            }

            // Reached only when everything above succeeded.
            destinationPackage.AdoptState(target);
            return destinationRelationshipId;
        }
        finally
        {
            target.Dispose();
        }
    }

    private static OpcPartName CopyClosure(OpcPackage target, OpcPackage source, OpcPartName sourceRoot,
        TraversalCounter traversal)
    {
        // Maps source part name to destination part name and also marks a part as visited.
        var copied = new Dictionary<OpcPartName, OpcPartName>();
        var copiedRelationships = new Dictionary<OpcPartName, IReadOnlyList<OpcRelationship>>();
        var importedParts = new List<(OpcPartName Name, string ContentType, byte[] Bytes)>();
        // Holds names picked for imports in this call; they do not exist in the target yet, so
        // AllocatePartName must be told to avoid them.
        var reservedNames = new HashSet<OpcPartName>();
        var copyOrder = new List<OpcPartName>();
        // Traversal is depth-first with an explicit stack instead of recursion.
        var pending = new Stack<OpcPartName>();
        pending.Push(sourceRoot);

        while (pending.TryPop(out var sourcePartName))
        {
            // A part can be pushed by several parents before it is popped; only the first pop
            // copies it.
            if (copied.ContainsKey(sourcePartName)) continue;

            var bytes = source.GetPartBytes(sourcePartName);
            traversal.Add(bytes.Length, sourcePartName.Value);
            var contentType = source.GetContentType(sourcePartName);
            var relationships = source.GetRelationships(OpcRelationshipSource.ForPart(sourcePartName));
            var destinationPartName = sourcePartName;
            if (target.PartExists(destinationPartName))
            {
                // An existing destination part is reused only when neither side has relationships,
                // the content types match exactly including case, and the bytes are identical. For
                // example, the same image with no relationships is shared instead of duplicated.
                var equivalent = relationships.Count == 0 &&
                                 target.GetRelationships(OpcRelationshipSource.ForPart(destinationPartName)).Count == 0 &&
                                 target.GetContentType(destinationPartName)
                                     .Equals(contentType, StringComparison.Ordinal);
                if (equivalent)
                {
                    var destinationBytes = target.GetPartBytes(destinationPartName);
                    // The comparison also reads the destination part, so its size counts toward
                    // the budget too.
                    traversal.Add(destinationBytes.Length, destinationPartName.Value);
                    equivalent = bytes.AsSpan().SequenceEqual(destinationBytes);
                }
                if (!equivalent)
                {
                    destinationPartName = target.AllocatePartName(sourcePartName, reservedNames);
                }
            }
            else if (reservedNames.Contains(destinationPartName))
            {
                // A name that is free in the target but already claimed by an earlier import in
                // this copy must be renamed as well.
                destinationPartName = target.AllocatePartName(sourcePartName, reservedNames);
            }

            copied[sourcePartName] = destinationPartName;
            copiedRelationships[sourcePartName] = relationships;
            copyOrder.Add(sourcePartName);
            // Reused parts already exist and are not imported again; new names are reserved
            // immediately so that later allocations skip them.
            if (!target.PartExists(destinationPartName))
            {
                reservedNames.Add(destinationPartName);
                importedParts.Add((destinationPartName, contentType, bytes));
            }

            // Pushing in reverse makes children pop in their relationship order; only children
            // that exist in the source and are not yet mapped are pushed.
            for (var index = relationships.Count - 1; index >= 0; index--)
            {
                if (relationships[index].ResolvedPartName is { } childName &&
                    source.PartExists(childName) && !copied.ContainsKey(childName))
                {
                    pending.Push(childName);
                }
            }
        }

        // Parts are added in one batch first; relationships follow only once every source part has
        // a destination name, since a child's name is settled only when it is popped.
        target.AddImportedParts(importedParts);
        foreach (var sourcePartName in copyOrder)
        {
            var destinationSource = OpcRelationshipSource.ForPart(copied[sourcePartName]);
            var relationships = new List<(string Id, string Type, string Target, OpcTargetMode Mode)>();
            foreach (var relationship in copiedRelationships[sourcePartName])
            {
                // Targets that are not parts are carried over through PreserveTarget.
                if (relationship.ResolvedPartName is not { } childName)
                {
                    relationships.Add((relationship.Id, relationship.RelationshipType,
                        PreserveTarget(relationship, destinationSource), relationship.TargetMode));
                    continue;
                }

                OpcPartName destinationChild;
                // Children that source.PartExists rejected were never pushed, so such
                // relationships end up here and are dropped with a notice to any observer instead
                // of failing the copy.
                if (!copied.TryGetValue(childName, out destinationChild!))
                {
                    // Impossible for a clean, valid source. Keep the edit total-graph-safe.
                    target.Observer?.ItemDropped(OpcPackageDropReason.DanglingRelationship, childName.Value);
                    continue;
                }
                // Ids and types are kept; the target is rebuilt relative to the destination name
                // of the source part.
                relationships.Add((relationship.Id, relationship.RelationshipType,
                    destinationSource.MakeRelativeTarget(destinationChild), OpcTargetMode.Internal));
            }
            target.AddRelationshipsCore(destinationSource, relationships);
        }

        // The root may have been renamed, so the caller gets its destination name.
        return copied[sourceRoot];
    }

    private static string PreserveTarget(OpcRelationship relationship, OpcRelationshipSource destination)
    {
        // Part targets are relativized from the new source, so the same part stays reachable from
        // a different location.
        if (relationship.ResolvedPartName is { } partName)
            return destination.MakeRelativeTarget(partName);
        // External targets are copied as written.
        if (relationship.TargetMode != OpcTargetMode.Internal)
            return relationship.SerializedTarget;
        // An absolute URI that does not start with '/' is kept verbatim, even in Internal mode.
        if (!relationship.SerializedTarget.StartsWith('/') &&
            Uri.TryCreate(relationship.SerializedTarget, UriKind.Absolute, out _))
        {
            return relationship.SerializedTarget;
        }
        try
        {
            // Any other target is resolved against the original source and then relativized from
            // the destination.
            var resolved = OpcRelationshipSet.ResolveInternalTarget(relationship.Source,
                relationship.SerializedTarget);
            return destination.MakeRelativeTarget(resolved);
        }
        catch (OpcPackageException exception) when (exception.Reason == OpcPackageError.InvalidRelationshipTarget)
        {
            // Resolves to a non-part (e.g. inside [Content_Types].xml): preserve verbatim
            // so a copy never aborts over a relationship this part never validated.
            return relationship.SerializedTarget;
        }
    }
}
