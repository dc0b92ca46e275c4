/*
 * Declares a lookup that returns the versions of a DMS input file.
 */
using System.Collections.Generic;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms;

public interface IDmsInputFileVersionsProvider<T> where T : IDmsInputFile
{
    IEnumerable<T> GetVersionsDescending(T inputFile);
}
