namespace Lornetec.Opc;

// Item relationship enumeration values (ECMA-376-1:2016-12, Part 2, relationship XML).
public enum OpcTargetMode
{
    /// <summary>
    /// Internal targets name parts within the package. External targets point outside it.
    /// </summary>
    Internal,
    External
}

// Diagnostic classification for the package reader's refusals.
public enum OpcPackageError
{
    /// <summary>
    /// Each value classifies one refusal carried by OpcPackageException.
    /// </summary>
    InvalidZip,
    LimitExceeded,
    PartNotFound,
    InvalidPartName,
    DuplicatePartName,
    InvalidContentTypes,
    InvalidRelationship,
    InvalidRelationshipTarget,
    DanglingRelationship,
    UnsupportedCompression,
    OutputPrecondition,
}
