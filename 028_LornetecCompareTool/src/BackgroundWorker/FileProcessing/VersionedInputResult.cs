using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.BackgroundWorker.FileProcessing;

/// <summary>
/// Contains the collection of files generated when handling a particular versioned input for DMS.
/// </summary>
/// <param name="Files">Files generated from all versions or the latest versions in a pair, depending on the desired modes</param>
/// <param name="RequiresVersionSelection">Indicates whether or not the provided versioned input requires the user to select a version</param>
/// <param name="RawVersions">The raw versions before any temp files are written, may be null</param>
public record VersionedInputResult(IList<IInputFile> Files, bool RequiresVersionSelection = false, IList<IInputFile> RawVersions = null);
