/*
 * Reports whether a file extension is the PNG extension, by plain equality.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine.Cleaners;

internal static class FileExtensionImageExtensions
{
    public static bool IsPng(this FileExtension extension) => extension == FileExtension.Png;
}
