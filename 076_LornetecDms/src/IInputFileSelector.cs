using System.Collections.Generic;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms;

/// <summary>
/// Covariant in T, so a selector of a derived file type can be used where a selector of IInputFile
/// is expected.
/// </summary>
public interface IInputFileSelector<out T> where T : IInputFile
{
    /// <summary>
    /// Select files from the DMS.
    /// </summary>
    /// <remarks>
    /// This will use vendor-specific APIs to select files from the user's DMS.
    ///
    /// In most cases, this method will block asynchronously, allowing the user to select pertinent files
    /// to process via the Lornetec SDK.
    /// </remarks>
    /// <returns>All input files the user selected for processing.</returns>
    IEnumerable<T> SelectFiles();
}
