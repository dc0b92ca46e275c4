using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Opc;

/// <summary>An opened or created Open Packaging Conventions ZIP container that owns its resource handles and mutable working state.</summary>
public sealed class OpcPackage : IDisposable
{
    // Mutated only via Interlocked.Exchange.
    private int disposed;
    // Guards the relationship sets of the selected state.
    private readonly Lock relationshipsLock = new();
    // Last allocated relationship number per source, so successive allocations stay distinct.
    private readonly Dictionary<OpcRelationshipSource, int> nextRelationshipIds = [];

    /// <summary>
    /// The state object is not copied here: a transaction gets a cloned state from Fork or
    /// CloneForTransaction before it reaches this constructor.
    /// </summary>
    private OpcPackage(OpcPackageBase packageBase, OpcPackageState state, IOpcDiagnosticsObserver? observer)
    {
        this.PackageBase = packageBase;
        this.State = state;
        this.Observer = observer;
    }

    internal OpcPackageBase PackageBase { get; }

    internal OpcPackageState State { get; private set; }

    internal IOpcDiagnosticsObserver? Observer { get; }

    internal OpcReadLimits Limits => this.PackageBase.Limits;

    /// <summary>Open a package from a seekable read stream with extrinsic bounds.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null"/>.</exception>
    /// <exception cref="OpcPackageException"><paramref name="source"/> is not a locatable OPC ZIP, <paramref name="options"/> carries no limits, or a part's content type is malformed or ambiguous.</exception>
    /// <exception cref="OpcLimitException">An ownership, structural, or uncompressed-size limit is exceeded.</exception>
    public static OpcPackage Open(Stream source, OpcOpenOptions? options = null)
        => OpenCore(source, NormalizeOptions(options), observer: null);

    internal static OpcPackage Open(Stream source, OpcOpenOptions? options, IOpcDiagnosticsObserver observer)
        => OpenCore(source, NormalizeOptions(options), observer ?? throw new ArgumentNullException(nameof(observer)));

    private static OpcPackage OpenCore(Stream source, OpcOpenOptions normalized, IOpcDiagnosticsObserver? observer)
    {
        // On failure after this point the container must be released, because no package exists
        // yet to own it.
        var packageBase = OpcPackageBase.Open(source, normalized.Limits, observer);
        try
        {
            var contentTypes = OpcContentTypesState.Load(packageBase);
            // A part without a content type cannot stage: such entries are dropped.
            packageBase.DropEntriesWithoutContentType(contentTypes);
            // Entries under a _rels prefix that no part or relationship set traversal reached are dropped.
            packageBase.DropOrphanRelationshipEntries();
            // Relationship sets and parts start out null so that they are parsed lazily from the
            // container.
            return new OpcPackage(packageBase, new OpcPackageState(contentTypes, relationshipSets: null, partMutations: null), observer);
        }
        catch
        {
            packageBase.Dispose();
            throw;
        }
    }

    /// <summary>Create a package with no parts and no relationship sources.</summary>
    /// <exception cref="ArgumentException"><paramref name="options"/> carries no limits.</exception>
    public static OpcPackage Create(OpcOpenOptions? options = null)
        => CreateCore(NormalizeOptions(options), observer: null);

    internal static OpcPackage Create(OpcOpenOptions? options, IOpcDiagnosticsObserver observer)
        => CreateCore(NormalizeOptions(options), observer ?? throw new ArgumentNullException(nameof(observer)));

    private static OpcPackage CreateCore(OpcOpenOptions normalized, IOpcDiagnosticsObserver? observer)
    {
        var packageBase = OpcPackageBase.Create(normalized.Limits, observer);
        return new OpcPackage(
            packageBase,
            new OpcPackageState(OpcContentTypesState.Create(), relationshipSets: null, partMutations: null),
            observer);
    }

    /// <summary>Gets the parts visible in this selected state in their effective-name ordinal order.</summary>
    public IEnumerable<OpcPart> Parts
    {
        get
        {
            this.ThrowIfDisposed();
            // Materialized before projection so that staging later does not change an enumeration
            // already handed out.
            var names = this.EffectivePartNames().OrderBy(static name => name.Value, StringComparer.OrdinalIgnoreCase).ToArray();
            return names.Select(this.CreatePart).ToArray();
        }
    }

    /// <summary>
    /// Creates a new COPW transaction for this package and takes its own package-container lease.
    /// The transaction inherits registered relationship sets already parsed by the source package.
    /// </summary>
    public OpcPackage Fork()
    {
        this.ThrowIfDisposed();
        // The lease is taken first, so the catch below gives back exactly this lease if cloning or
        // construction fails.
        this.PackageBase.AddLease();
        OpcPackage transaction;
        try
        {
            OpcPackageState state;
            // The clone runs under the relationships lock because GetRelationshipSet may be adding
            // a lazily parsed set to the dictionary at the same moment.
            using (this.relationshipsLock.EnterScope())
            {
                state = this.State.Clone();
            }

            transaction = new OpcPackage(this.PackageBase, state, this.Observer);
        }
        catch
        {
            this.PackageBase.Dispose();
            throw;
        }

        this.Observer?.PackageForked();
        return transaction;
    }

    public bool TryGetPart(OpcPartName name, [NotNullWhen(true)] out OpcPart? part)
    {
        this.ThrowIfDisposed();
        if (!this.PartExists(name))
        {
            part = null;
            return false;
        }

        part = this.CreatePart(name);
        return true;
    }

    public OpcPart GetPart(OpcPartName name)
        => this.TryGetPart(name, out var part)
            ? part
            : throw PartNotFound(name);

    public OpcPart AddPart(OpcPartName name, string? contentType, Stream content)
    {
        this.ThrowIfDisposed();
        if (this.PartExists(name))
        {
            throw new OpcPackageException(OpcPackageError.DuplicatePartName, "Part already exists", name.Value);
        }

        var bytes = ReadPartContent(content, name);
        // Stage both sides; copy the overrides map now that it gains an entry.
        var contentTypes = this.State.ContentTypes.WithPartAdded(name, contentType);
        this.State.PartMutations[name] = bytes;
        this.State.ContentTypes = contentTypes;
        return this.CreatePart(name);
    }

    public void ReplacePart(OpcPartName name, Stream content, string? contentType = null)
    {
        this.ThrowIfDisposed();
        if (!this.PartExists(name))
        {
            throw PartNotFound(name);
        }

        var bytes = ReadPartContent(content, name);
        // A null content type keeps the part's current resolution; only an explicit value replaces
        // it.
        var contentTypes = contentType is null
            ? this.State.ContentTypes
            : this.State.ContentTypes.WithContentType(name, contentType);
        this.State.PartMutations[name] = bytes;
        this.State.ContentTypes = contentTypes;
    }

    public void DeletePart(OpcPartName name)
    {
        this.ThrowIfDisposed();
        if (!this.PartExists(name))
        {
            throw PartNotFound(name);
        }

        // RemovePartWithClosure returns false only when some other existing part or the package
        // still references the part.
        if (!this.RemovePartWithClosure(name))
        {
            throw new OpcPackageException(
                OpcPackageError.DanglingRelationship,
                "Part has incoming relationships",
                name.Value);
        }
    }

    /// <summary>
    /// Allocates an available part name from <paramref name="preferred"/> by numeric suffixing,
    /// treating <paramref name="reserved"/> names as occupied. Pure: allocates, stages nothing, and repeated calls return the same name if nothing intervenes.
    /// </summary>
    /// <exception cref="ObjectDisposedException">The package has been disposed.</exception>
    public OpcPartName AllocatePartName(OpcPartName preferred, IReadOnlySet<OpcPartName>? reserved = null)
    {
        this.ThrowIfDisposed();
        if (!this.IsOccupied(preferred, reserved))
        {
            return preferred;
        }

        var value = preferred.Value;
        // For "/word/document.xml", folderEnd is 6 and lastDot is 14.
        var folderEnd = value.LastIndexOf('/') + 1;    // 0 when the name has no folder
        var lastDot = value.LastIndexOf('.');
        // A dot that falls inside a folder segment is not an extension, so the whole name counts
        // as the stem.
        if (lastDot <= folderEnd - 1)
        {
            lastDot = value.Length;                   // no extension past the folder separator
        }

        var stem = value[..lastDot];
        var stemEnd = stem.Length;
        // The folderEnd + 1 bound keeps one stem character, so "/a/7.xml" stays "/a/7" and becomes
        // "/a/72.xml" rather than losing its stem.
        while (stemEnd > folderEnd + 1 && char.IsAsciiDigit(stem[stemEnd - 1]))
        {
            stemEnd--;                                // Strip trailing digits, keeping at least one stem character.
        }

        stem = stem[..stemEnd];
        // Numbering starts at 2, so "/a/img1.png" becomes "/a/img2.png", then "/a/img3.png" and so
        // on while each is occupied.
        var suffix = 2;
        while (true)
        {
            // Parse runs on every candidate, so a name the suffix makes invalid throws here.
            var candidate = OpcPartName.Parse($"{stem}{suffix}{value[lastDot..]}");
            if (!this.IsOccupied(candidate, reserved))
            {
                return candidate;
            }

            suffix++;
        }
    }

    /// <summary>
    /// Delete <paramref name="name"/> and its maximal relationship-only closure: the parts reachable from it through explicit internal relationships that other reachable parts do not still reference.
    /// Returns <see langword="false"/> without staging anything when the part does not exist or no such closure exists, leaving raising an error or a no-op to the caller.
    /// </summary>
    public bool TryDeletePart(OpcPartName name)
    {
        this.ThrowIfDisposed();
        return this.PartExists(name) && this.RemovePartWithClosure(name);
    }

    // Closure deletion shared by the strict DeletePart and the lenient TryDeletePart.
    private bool RemovePartWithClosure(OpcPartName name)
    {
        // Count internal references between existing parts, ignoring self-references. A closure part is admitted only
        // once every part referencing it has itself been admitted, so no part outside the closure still depends on it.
        var incomingCounts = new Dictionary<OpcPartName, int>();
        var internalTargets = new Dictionary<OpcPartName, List<OpcPartName>>();
        foreach (var source in this.AllRelationshipSources())
        {
            // Relationship sets of parts that no longer exist do not count as references.
            if (!source.IsPackage && !this.PartExists(source.PartName!.Value))
            {
                continue;
            }

            foreach (var relationship in this.GetRelationshipSet(source).Relationships)
            {
                if (relationship.TargetMode != OpcTargetMode.Internal || relationship.ResolvedPartName is not { } target || !this.PartExists(target))
                {
                    continue;
                }
                var sourcePart = source.PartName;
                // Self-references are skipped; otherwise a part that points to itself could never
                // reach a count of zero.
                if (sourcePart == target)
                {
                    continue;
                }

                incomingCounts[target] = incomingCounts.GetValueOrDefault(target) + 1;
                // Package-level relationships add to the incoming counts but have no entry in
                // internalTargets, so a target the package references never reaches zero and is
                // never deleted.
                if (sourcePart is { } reader)
                {
                    if (!internalTargets.TryGetValue(reader, out var targets))
                    {
                        internalTargets[reader] = targets = [];
                    }

                    targets.Add(target);
                }
            }
        }

        // The part asked for must have no incoming references at all. After that, the walk admits
        // a target only when every reference to it comes from parts already admitted.
        if (incomingCounts.GetValueOrDefault(name) != 0)
        {
            return false;
        }

        var closure = new HashSet<OpcPartName>();
        var queue = new Stack<OpcPartName>();
        queue.Push(name);
        while (queue.TryPop(out var part))
        {
            // Add returns false for a part that is already admitted, so each part expands only
            // once even when it is pushed more than once.
            if (!closure.Add(part) || !internalTargets.TryGetValue(part, out var targets))
            {
                continue;
            }

            foreach (var target in targets)
            {
                // Every target in internalTargets was counted above, so the indexer cannot miss.
                var remaining = incomingCounts[target] - 1;
                incomingCounts[target] = remaining;
                if (remaining == 0)
                {
                    queue.Push(target);
                }
            }
        }

        // OPC 10.1.2.2: only overrides naming removed parts leave the map.
        var contentTypes = this.State.ContentTypes.WithPartsDeleted(closure);
        foreach (var deleted in closure)
        {
            // A null mutation marks a deletion; GetPartBytes treats it as not found.
            this.State.PartMutations[deleted] = null;
            var deletedSource = OpcRelationshipSource.ForPart(deleted);
            // Each deleted part's own relationship set is staged as empty, so its outgoing links
            // are dropped along with it.
            this.SetRelationshipSet(deletedSource, OpcRelationshipSet.Empty(deletedSource));
        }

        this.State.ContentTypes = contentTypes;
        return true;
    }

    public IReadOnlyList<OpcRelationship> GetRelationships(OpcRelationshipSource source)
    {
        this.ThrowIfDisposed();
        this.ThrowIfMissingSource(source);
        return this.GetRelationshipSet(source).Relationships;
    }

    public bool TryGetRelationship(OpcRelationshipSource source, string id, [NotNullWhen(true)] out OpcRelationship? relationship)
    {
        ArgumentNullException.ThrowIfNull(id);
        this.ThrowIfDisposed();
        // A missing source part reports false instead of throwing, unlike the other relationship
        // accessors.
        if (!source.IsPackage && !this.PartExists(source.PartName!.Value))
        {
            relationship = null;
            return false;
        }

        return this.GetRelationshipSet(source).TryGet(id, out relationship);
    }

    /// <exception cref="ArgumentOutOfRangeException"><paramref name="mode"/> is not a defined <see cref="OpcTargetMode"/>.</exception>
    public OpcRelationship AddRelationship(OpcRelationshipSource source, string id, string type, string target, OpcTargetMode mode = OpcTargetMode.Internal)
    {
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(type);
        ArgumentNullException.ThrowIfNull(target);
        if (mode is not (OpcTargetMode.Internal or OpcTargetMode.External))
        {
            throw new ArgumentOutOfRangeException(nameof(mode), mode, "Undefined target mode");
        }

        OpcRelationshipSet.ValidateCallerSuppliedId(id);
        return this.AddRelationshipCore(source, id, type, target, mode);
    }

    // Shared with the interpreter; does not validate the id as caller-supplied.
    internal OpcRelationship AddRelationshipCore(OpcRelationshipSource source, string id, string type, string target, OpcTargetMode mode)
    {
        this.AddRelationshipsCore(source, [(id, type, target, mode)]);
        return this.GetRelationshipSet(source).TryGet(id, out var added)
            ? added
            : throw new InvalidOperationException("Added relationship missing from its set");
    }

    // All-or-nothing batch used by the interpreter: every addition folded into one persisted set so a dangling target rejects the whole batch.
    internal void AddRelationshipsCore(OpcRelationshipSource source, IReadOnlyList<(string Id, string Type, string Target, OpcTargetMode Mode)> additions)
    {
        this.ThrowIfDisposed();
        this.ThrowIfMissingSource(source);
        if (additions.Count == 0)
        {
            return;
        }

        // Every addition is checked against one candidate set that is persisted only at the end,
        // so a single failing addition leaves the stored set untouched.
        var set = this.GetRelationshipSet(source).WithAllAdded(additions);
        foreach (var (id, _, _, _) in additions)
        {
            if (!set.TryGet(id, out var added))
            {
                throw new InvalidOperationException("Added relationship missing from its set");
            }

            // Internal targets must already exist. External targets and targets that do not
            // resolve to a part are not checked here.
            if (added.TargetMode == OpcTargetMode.Internal && added.ResolvedPartName is { } resolved && !this.PartExists(resolved))
            {
                throw new OpcPackageException(OpcPackageError.DanglingRelationship, "Relationship target does not exist", resolved.Value);
            }
        }

        this.SetRelationshipSet(source, set);
    }

    public string NextRelationshipId(OpcRelationshipSource source)
    {
        this.ThrowIfDisposed();
        this.ThrowIfMissingSource(source);
        // The number remembered in this package lets successive calls move forward even when the
        // caller never adds the returned id. For example, with rId3 present the calls return rId4,
        // then rId5.
        var next = this.nextRelationshipIds.GetValueOrDefault(source);
        foreach (var relationship in this.GetRelationshipSet(source).Relationships)
        {
            // Only ids of the form "rId" followed by a number take part; any other id is ignored
            // when picking the next number.
            if (relationship.Id.StartsWith("rId", StringComparison.Ordinal)
                && int.TryParse(relationship.Id.AsSpan(3), out var number)
                && number > next)
            {
                next = number;
            }
        }

        // This is per-package state, not part of State, so Fork and AdoptState neither copy it nor
        // carry it across.
        this.nextRelationshipIds[source] = next + 1;
        return $"rId{next + 1}";
    }

    public bool DeleteRelationship(OpcRelationshipSource source, string id)
    {
        ArgumentNullException.ThrowIfNull(id);
        this.ThrowIfDisposed();
        this.ThrowIfMissingSource(source);
        var set = this.GetRelationshipSet(source).WithDeleted(id, out var deleted);
        if (deleted)
        {
            this.SetRelationshipSet(source, set);
        }

        return deleted;
    }

    public string CopyRelationshipAndTargetGraph(
        OpcPackage sourcePackage,
        OpcRelationshipSource source,
        string relationshipId,
        OpcRelationshipSource destination,
        string destinationRelationshipId)
    {
        ArgumentNullException.ThrowIfNull(sourcePackage);
        ArgumentNullException.ThrowIfNull(destinationRelationshipId);
        // The destination id is checked before anything is read from the source package, so a bad
        // id fails without side effects.
        OpcRelationshipSet.ValidateCallerSuppliedId(destinationRelationshipId);
        this.ThrowIfDisposed();
        sourcePackage.ThrowIfDisposed();
        this.ThrowIfMissingSource(destination);
        return !sourcePackage.TryGetRelationship(source, relationshipId, out var relationshipTarget)
            ? throw new OpcPackageException(OpcPackageError.InvalidRelationship, "Relationship not found", source.ToString())
            : OpcGraphCopier.Copy(this, sourcePackage, relationshipTarget, destination, destinationRelationshipId);
    }

    /// <summary>Writes the committed parts and effective relationship sources as a new compact ZIP package.</summary>
    /// <param name="emptyDestination">A stream verified to be empty before the package is written.</param>
    /// <exception cref="ObjectDisposedException">The package has been disposed.</exception>
    /// <exception cref="ArgumentException">The destination stream is not empty.</exception>
    public void WriteTo(Stream emptyDestination)
    {
        this.ThrowIfDisposed();
        OpcPackageWriter.Write(this, emptyDestination);
    }

    /// <summary>Writes the committed state to a new byte array as a complete ZIP package.</summary>
    /// <exception cref="ObjectDisposedException">The package has been disposed.</exception>
    public byte[] ToArray()
    {
        using var stream = new MemoryStream();
        this.WriteTo(stream);
        return stream!.ToArray();
    }

    public void Dispose()
    {
        // The exchange makes exactly one caller release the container lease, even when Dispose
        // runs concurrently.
        if (Interlocked.Exchange(ref this.disposed, 1) != 0)
        {
            return;    // OK to call Dispose multiple times.
        }

        this.PackageBase.Dispose();
    }

    /// <summary>The content type for a part; content reads that need it without caching bytes here.</summary>
    internal string GetContentType(OpcPartName name)
    {
        this.ThrowIfDisposed();
        if (!this.PartExists(name))
        {
            throw PartNotFound(name);
        }

        // Resolved from this package's state so a transaction's staged override/type/default, not its container's committed bytes, answers.
        return this.State.ContentTypes.Resolve(name);
    }

    /// <summary>
    /// A read-only stream over the part's bytes: staged content when this package staged the part, else the
    /// container's content.
    /// </summary>
    internal Stream OpenPart(OpcPartName name)
    {
        this.ThrowIfDisposed();
        if (!this.PartExists(name))
        {
            throw PartNotFound(name);
        }

        return new MemoryStream(this.GetPartBytes(name), writable: false);
    }

    private static OpcOpenOptions NormalizeOptions(OpcOpenOptions? options)
    {
        options ??= new OpcOpenOptions();
        return options.Limits is not null
            ? options
            : throw new ArgumentException("Limits are required", nameof(options));
    }

    // Selected-state part presence; package-part relationships are not parts.
    internal IEnumerable<OpcPartName> EffectivePartNames()
        => this.State.EffectivePartNames(this.PackageBase);

    // Selected-state part presence, shared by mutation checks and the relationship interpreter.
    internal bool PartExists(OpcPartName name)
        => this.State.PartExists(this.PackageBase, name);

    internal byte[] GetPartBytes(OpcPartName name)
    {
        // A staged entry wins over container bytes, including a staged deletion.
        if (this.State.PartMutations.TryGetValue(name, out var mutation))
        {
            return mutation ?? throw PartNotFound(name);
        }

        return this.PackageBase.ReadPart(name, this.Observer);
    }

    // Staged in caller order; content types are committed only once every part passes the checks.
    internal void AddImportedParts(IReadOnlyList<(OpcPartName Name, string ContentType, byte[] Bytes)> parts)
    {
        var seen = new HashSet<OpcPartName>();
        foreach (var part in parts)
        {
            // A name repeated within the batch is rejected just like one that already exists in
            // the package.
            if (!seen.Add(part.Name) || this.PartExists(part.Name))
            {
                throw new OpcPackageException(OpcPackageError.DuplicatePartName, "Part already exists", part.Name.Value);
            }

            // Fresh bytes created or copied for staging: hold them to the same per-part and aggregate limits as AddPart.
            if (part.Bytes.Length > this.Limits.MaxEntryUncompressedBytes || part.Bytes.Length > this.Limits.MaxTraversalUncompressedBytes)
            {
                throw new OpcPackageException(OpcPackageError.LimitExceeded, "Part content exceeds configured limit", part.Name.Value);
            }
        }

        // Stage both sides; copy the overrides map once for the whole batch.
        var contentTypes = this.State.ContentTypes.WithPartsAdded(parts.Select(static part => (part.Name, part.ContentType)));
        foreach (var part in parts)
        {
            this.State.PartMutations[part.Name] = part.Bytes;
        }

        this.State.ContentTypes = contentTypes;
    }

    // Content streams are caller-controlled, so enforce the per-part cap while copying instead of
    // materializing first: a payload over the limit stops as soon as it passes the cap rather than buffering
    // whatever the source offers.
    private byte[] ReadPartContent(Stream content, OpcPartName name)
    {
        ArgumentNullException.ThrowIfNull(content);
        if (!content.CanRead)
        {
            throw new ArgumentException("Content must be readable", nameof(content));
        }

        using var stream = new MemoryStream();
        // 81920 bytes stays under the large-object-heap threshold, so each read does not allocate
        // on that heap.
        var buffer = new byte[81920];
        long read = 0;
        while (true)
        {
            var count = content.Read(buffer, 0, buffer.Length);
            if (count == 0)
            {
                break;
            }

            // Checked arithmetic turns a long overflow into an OverflowException instead of
            // wrapping past the caps.
            read = checked(read + count);
            // Enforce both caps while copying: neither the per-part nor the aggregate input cap
            // admits buffering an unbounded caller stream.
            if (read > this.PackageBase.Limits.MaxEntryUncompressedBytes
                || read > this.PackageBase.Limits.MaxTraversalUncompressedBytes)
            {
                throw new OpcPackageException(OpcPackageError.LimitExceeded, "Part content exceeds configured limit", name.Value);
            }

            stream.Write(buffer, 0, count);
        }

        return stream.ToArray();
    }

    // Returns the parsed set, parsing it on first use.
    internal OpcRelationshipSet GetRelationshipSet(OpcRelationshipSource source)
    {
        // A lazily parsed set is stored in the shared dictionary, so both the lookup and the
        // insert happen under the lock.
        using var _ = this.relationshipsLock.EnterScope();
        if (this.State.RelationshipSets.TryGetValue(source, out var existing))
        {
            return existing;
        }

        var set = this.PackageBase.RelationshipEntries.TryGetValue(source, out var entry)
            ? OpcRelationshipSet.Load(this.PackageBase, source, entry, this.Observer)
            : OpcRelationshipSet.Empty(source);
        this.State.RelationshipSets[source] = set;
        return set;
    }

    internal void SetRelationshipSet(OpcRelationshipSource source, OpcRelationshipSet set)
    {
        using var _ = this.relationshipsLock.EnterScope();
        this.State.RelationshipSets[source] = set;
    }

    // All relationship source paths: those found in the container plus those added by a transaction.
    internal IEnumerable<OpcRelationshipSource> AllRelationshipSources()
    {
        using var _ = this.relationshipsLock.EnterScope();
        // The result is handed out after the lock is released; callers must not rely on the lock
        // while enumerating it.
        return this.State.AllRelationshipSources(this.PackageBase);
    }

    // An internal relationship must target an existing part, else it is dropped as a dangling relationship.
    internal OpcRelationshipSet DropDanglingRelationships(OpcRelationshipSet set)
    {
        HashSet<string>? dropped = null;
        foreach (var relationship in set.Relationships)
        {
            if (relationship.TargetMode == OpcTargetMode.Internal
                && relationship.ResolvedPartName is { } resolved
                && !this.PartExists(resolved))
            {
                this.Observer?.ItemDropped(OpcPackageDropReason.DanglingRelationship, resolved.Value);
                (dropped ??= []).Add(relationship.Id);
            }
        }

        // The original set is returned unchanged when nothing is dangling, and each drop is
        // reported to the observer.
        return dropped is null ? set : set.WithAllDeleted(dropped);
    }

    private void ThrowIfMissingSource(OpcRelationshipSource source)
    {
        if (!source.IsPackage && !this.PartExists(source.PartName!.Value))
        {
            throw PartNotFound(source.PartName.Value);
        }
    }

    /// <summary>Snapshots this package's state into a new transaction that takes its own container lease.</summary>
    internal OpcPackage CloneForTransaction()
    {
        this.PackageBase.AddLease();
        try
        {
            OpcPackageState state;
            // Clone runs here under the relationships lock, as in Fork.
            using (this.relationshipsLock.EnterScope())
            {
                state = this.State.Clone();
            }

            return new OpcPackage(this.PackageBase, state, this.Observer);
        }
        catch
        {
            this.PackageBase.Dispose();
            throw;
        }
    }

    /// <summary>Adopt a committed transaction's state. The transaction keeps its container lease and remains usable as an independent handle.</summary>
    internal void AdoptState(OpcPackage transaction)
    {
        OpcPackageState state;
        using (transaction.relationshipsLock.EnterScope())
        {
            state = transaction.State.Clone();
        }

        using (this.relationshipsLock.EnterScope())
        {
            this.State = state;
        }
    }

    private void ThrowIfDisposed()
        => ObjectDisposedException.ThrowIf(Volatile.Read(in this.disposed) != 0, this);

    private static OpcPackageException PartNotFound(OpcPartName name)
        => new(OpcPackageError.PartNotFound, "Part not found", name.Value);

    private OpcPart CreatePart(OpcPartName name)
        => new(this, name);

    private bool IsOccupied(OpcPartName name, IReadOnlySet<OpcPartName>? reserved)
        => this.PartExists(name) || (reserved?.Contains(name) ?? false);
}
