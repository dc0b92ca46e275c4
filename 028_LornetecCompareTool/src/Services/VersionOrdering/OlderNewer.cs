/*
 * Holds the two files of a comparison as older and newer.
 */
namespace Lornetec.CompareTool.Services.VersionOrdering
{
    using Lornetec.Dms.InputFile;

    public sealed record OlderNewer(IInputFile Older, IInputFile Newer);
}
