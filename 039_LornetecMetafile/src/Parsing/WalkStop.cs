namespace Lornetec.Metafile.Parsing;

/// <summary>Why a record walk stopped.</summary>
internal enum WalkStop
{
    /// <summary>The walk has not stopped.</summary>
    None,
    /// <summary>The data ended cleanly between records.</summary>
    EndOfData,
    /// <summary>The end-of-file record was read.</summary>
    EndOfFile,
    /// <summary>Fewer bytes remain than a record header needs.</summary>
    TruncatedHeader,
    /// <summary>A record's size is below its own header.</summary>
    RecordTooSmall,
    /// <summary>A record's size runs past the data.</summary>
    RecordOverrun,
    /// <summary>An EMF+ record's data size runs past its record size.</summary>
    DataSizeOverrun,
    /// <summary>The record limit was reached with records still to read.</summary>
    TooManyRecords,
}
