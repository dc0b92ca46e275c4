/*
 * Claims NetDocs file descriptors but reports no server edit time for any file, always returning
 * false with utc left at default.
 */
using System;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments.Adapters;
using JetBrains.Annotations;

namespace Lornetec.Dms.NetDocuments;

[UsedImplicitly]
public sealed class NetDocsServerEditDateProvider : IServerEditDateProvider
{
    public bool CanHandle(IInputFile file) => file is NetDocsFileDescriptor;

    public bool TryGetServerEditUtc(IInputFile file, out DateTime utc)
    {
        utc = default;
        return false;
    }
}
