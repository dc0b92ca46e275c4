/*
 * Pairs identity evidence with its files; fewer than two files makes a singleton.
 */
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.VersionOrdering;

public sealed record DocumentGroup(IdentityEvidence Evidence, IReadOnlyList<IInputFile> Files)
{
    public bool IsSingleton => Files.Count < 2;
}
