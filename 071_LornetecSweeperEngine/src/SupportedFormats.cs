using System;
using System.Collections.Generic;
using Lornetec.Sweeper.Engine.Cleaners;
using Lornetec.Sweeper.Engine.Media;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Engine;

/// <summary>
/// The file extensions the engine cleans: the keys of the <see cref="Cleaner"/>'s dispatch table.
/// ExifTool is never started here; only the table's keys are read.
/// </summary>
public static class SupportedFormats
{
    public static IReadOnlyCollection<FileExtension> All { get; } =
        new Cleaner(new ImageCleaner(new Lazy<ExifToolWrapper>(ExifToolWrapper.CreateStarted))).SupportedExtensions;
}
