namespace Lornetec.Metafile.Model;

/// <summary>Which record format a record or issue belongs to.</summary>
internal enum RecordFamily
{
    Emf,
    EmfPlus,
    Wmf,
}

/// <summary>How a walked record fared in validation.</summary>
internal enum RecordStatus
{
    Ok,
    Unknown,
    Malformed,
}

/// <summary>How a parse ended. <see cref="Complete"/> is the zero value, kept until a failure is recorded.</summary>
internal enum ParseOutcome
{
    Complete,
    Truncated,
    Corrupt,
    LimitExceeded,
    InternalError,
}

/// <summary>The kind of a parse diagnostic.</summary>
internal enum IssueKind
{
    MalformedRecord,
    UnknownRecord,
    HeaderField,
    UnalignedRecordSize,
    TrailingBytes,
    RecordCountMismatch,
    SizeMismatch,
    PlaceableChecksum,
    EmfPlusWithoutHeader,
    EmfPlusFraming,
    EmfPlusContinuation,
}

/// <summary>The detected metafile kind.</summary>
internal enum MetafileKind
{
    Unknown,
    Emf,
    EmfPlusDual,
    EmfPlusOnly,
    Wmf,
    WmfPlaceable,
}

/// <summary>GDI mapping modes (MS-WMF §2.1.1.16).</summary>
internal enum MapMode
{
    Text = 1,
    LoMetric = 2,
    HiMetric = 3,
    LoEnglish = 4,
    HiEnglish = 5,
    Twips = 6,
    Isotropic = 7,
    Anisotropic = 8,
}
