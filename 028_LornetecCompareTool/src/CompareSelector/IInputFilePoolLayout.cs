using System.Collections.Generic;
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// A selector layout holding a pool of input files, which can be handed over when the layout changes.
/// </summary>
internal interface IInputFilePoolLayout
{
    IList<IInputFile> ExtractInputFiles();

    void RestoreInputFiles(IList<IInputFile> files);

    ComparisonInputFileContext ResolveLaunchInputContext();
}
