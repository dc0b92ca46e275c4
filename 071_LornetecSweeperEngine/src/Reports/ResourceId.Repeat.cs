/*
 * Wraps a resource identifier; From builds one from a file path's POSIX form.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Reports;

public sealed record ResourceId(string Id)
{
    public static ResourceId From(FilePath path)
    {
        return new ResourceId(path.AsPosix());
    }
}
