using System;
using System.Linq;

namespace Lornetec.Opc;

// Source of a relationship set: a part, or the implicit package source "/".
public readonly record struct OpcRelationshipSource : IEquatable<OpcRelationshipSource>
{
    private readonly OpcPartName? _partName;
    private readonly bool _isInitialized;
    /// <summary>
    /// The package root is the one initialized source whose part name is null.
    /// </summary>
    static readonly OpcRelationshipSource s_packageRoot = new(null);

    OpcRelationshipSource(OpcPartName? partName)
    {
        _partName = partName;
        _isInitialized = true;
    }

    // OPC implicit package root "/".
    public static OpcRelationshipSource Package => s_packageRoot;

    public static OpcRelationshipSource ForPart(OpcPartName partName) =>
        new(partName);

    /// <summary>
    /// This goes through PartName, so it throws on a default-constructed value instead of reporting
    /// it as the package.
    /// </summary>
    public bool IsPackage => PartName is null;

    /// <summary>
    /// A default-constructed value was never initialized, so this throws rather than passing as the
    /// package root.
    /// </summary>
    public OpcPartName? PartName => _isInitialized ? _partName : throw new InvalidOperationException("Uninitialized relationship source");

    // ZIP entry name of this source's `_rels` part.
    public string RelationshipsEntryName =>
        IsPackage ? "_rels/.rels" : EntryNameFor(PartName!.Value.ZipEntryName);

    /// <summary>
    /// Part "b.xml" maps to "_rels/b.xml.rels", and part "a/b.xml" maps to "a/_rels/b.xml.rels".
    /// </summary>
    internal static string EntryNameFor(string partEntryName)
    {
        int slash = partEntryName.LastIndexOf('/');
        return slash < 0
            ? "_rels/" + partEntryName + ".rels"
            : partEntryName[..slash] + "/_rels/" + partEntryName[(slash + 1)..] + ".rels";
    }

    // Target OpcPartName → OPC relative reference from this source.
    public string MakeRelativeTarget(OpcPartName target)
    {
        // Targets from the package root are its entry names unchanged, with no leading slash.
        if (IsPackage) { return target.ZipEntryName; }
        // Source.ZipEntryName is "a/b.xml"
        // break into several paths of segments using '/' delimiter
        // target.ZipEntryName is "a/c.xml" → "c.xml".
        var source = PartName!.Value.ZipEntryName.Split('/');
        var dest = target.ZipEntryName.Split('/');

        // Drop the source's final "b.xml" segment — it is the part itself — then
        // drop the directory segments the two paths share as a common prefix.
        int srcDirs = source.Length - 1;
        // The comparison is case-insensitive, so "A/x.xml" and "a/y.xml" share "A". Only the
        // source's directory segments can match, never its file name.
        int shared = 0;
        while (shared < srcDirs
            && shared < dest.Length
            && source[shared].Equals(dest[shared], StringComparison.OrdinalIgnoreCase))
        { shared++; }

        // When `target` is a strict ancestor of this `source`, the loop stops at
        // `shared = dest.Length`, one past the end of `target.ZipEntryName`. The
        // target's remaining segment is then the final "file.xml", which must
        // not be treated as a directory.
        if (shared > 0 && shared == srcDirs && shared == dest.Length)
        {
            // Without this step dest[shared..] would be empty and the result would be only "..".
            // One segment of the target is always kept.
            shared--;
        }

        // For source "a/b/c.xml" and target "a/d.xml", srcDirs is 2 and shared is 1, giving
        // "../d.xml".
        var ups = Enumerable.Repeat("..", srcDirs - shared);
        return string.Join('/', ups.Concat(dest[shared..]));
    }

    /// <summary>
    /// A default-constructed value prints as empty instead of throwing.
    /// </summary>
    public override string ToString() =>
        _isInitialized ? IsPackage ? "/" : PartName!.Value.ToString() : string.Empty;

    internal static bool TryFromRelationshipsEntry(string entryName, out OpcRelationshipSource source)
    {
        source = default;
        // This match is case-insensitive, like every name test below.
        if (entryName.Equals("_rels/.rels", StringComparison.OrdinalIgnoreCase))
        {
            source = Package;
            return true;
        }
        //
        // This generic format:
        //   "a/b/_rels/c.xml.rels".
        // which pertains to a part entry name: "a/b/c.xml".
        // However if this not in the form `.../_rels/<name>.rels` entry name,
        // not a relationships entry:
        var segments = entryName.Split('/');
        // Fewer than two segments means there is no "_rels" directory.
        if (segments.Length < 2
            || !segments[^2].Equals("_rels", StringComparison.OrdinalIgnoreCase)
            || !segments[^1].EndsWith(".rels", StringComparison.OrdinalIgnoreCase))
        { return false; }

        // In that format:
        // remove the trailing ".rels" suffix, "c.xml.rels" => "c.xml",
        // and if that leaves nothing (".rels"), no part is named.
        var rawFileName = segments[^1][..^5];  
        // The [..^5] removes the five characters of ".rels".
        if (rawFileName.Length == 0) { return false; }

        // Assemble the source part's zip entry name: the directories before
        // "_rels" plus that file name: 
        // "a/b/_rels/c.xml.rels" pertains to part zip entry name "a/b/c.xml".
        //  [.., "_rels", "c.xml.rels"] => srcEntryName: "a/b/c.xml"
        var directoryPath = segments[..^2];
        var srcEntryName = string.Join('/', directoryPath.Append(rawFileName));

        // Parse of "/" + "a/b/c.xml" => "/a/b/c.xml" and if it
        // succeeds we have verified the source's entry
        // name is an OpcPartName (satisfies their grammar):
        if (!OpcPartName.TryParse("/" + srcEntryName, out var partName)) { return false; }

        // It only gets here when the derived name parses as a valid part name.
        source = ForPart(partName);
        return true;
    }
}
