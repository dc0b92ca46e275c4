namespace Lornetec.Metafile;

/// <summary>An EMF+ continuation-chunk accumulator (§2.3.1.2.2).</summary>
/// <param name="ObjectId">The object index (0–63) being assembled.</param>
/// <param name="FirstRecord">Index of the first fragment record.</param>
/// <param name="LastRecord">Index of the most recent fragment record.</param>
/// <param name="TotalSize">Total number of bytes accumulated so far.</param>
/// <param name="Complete">True once the last fragment has been appended.</param>
internal readonly record struct EmfPlusContinuedObject(
    byte ObjectId,
    int FirstRecord,
    int LastRecord,
    uint TotalSize,
    bool Complete);
