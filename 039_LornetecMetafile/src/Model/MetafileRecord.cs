/*
 * Locates one record in the source buffer; Slice cuts out its bytes and throws if Offset or Length
 * overrun data.
 */
using System;

namespace Lornetec.Metafile.Model;

internal readonly record struct MetafileRecord(
    int Offset, int Length, uint Type, ushort Flags, RecordFamily Family, RecordStatus Status)
{
    public bool IsValid => Status == RecordStatus.Ok;
    public ReadOnlySpan<byte> Slice(ReadOnlySpan<byte> data) => data.Slice(Offset, Length);
}
