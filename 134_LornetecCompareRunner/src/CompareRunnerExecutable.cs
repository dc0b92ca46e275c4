/*
 * Builds the runner executable's path in the assembly directory, adding the .exe suffix only on
 * Windows.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner;

public static class CompareRunnerExecutable
{
    public static FilePath Path => PathExtensions.AssemblyDir / $"Lornetec.CompareRunner{(OperatingSystem.IsWindows() ? ".exe" : "")}";
}
