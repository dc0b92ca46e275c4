namespace Lornetec.Opc;

// Internal observation seam for package diagnostics: part inflation, forking,
// materialization and repair-log dropped items/normalizations.
internal interface IOpcDiagnosticsObserver
{
    /// <summary>
    /// Implementations receive these calls; the ordering between them is not enforced here.
    /// </summary>
    void PartInflated(OpcPartName name, long bytes);
    void PackageForked();
    void MaterializationStarted();
    void MaterializationCompleted(long outputBytes);
    void ItemDropped(OpcPackageDropReason reason, string subject);
    void ItemNormalized(OpcPartName name, string rawName);
}

// Shared diagnostics payload types.
internal enum OpcPackageDropReason
{
    /// <summary>
    /// Reasons for items dropped during repair, reported through ItemDropped.
    /// </summary>
    InvalidPartName,
    UntypedPart,
    OrphanRelationships,
    EmptyRelationships,
    InvalidRelationshipTarget,
    DanglingRelationship,
}
