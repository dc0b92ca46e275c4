/*
 * Defines a contract for turning a dropped System.Windows data object into input files, reporting
 * success.
 */
using Lornetec.Dms.InputFile;
using System.Collections.Generic;
using System.Windows;

namespace Lornetec.Dms.NetFramework
{
    public interface IDragAndDropProvider
    {
        bool TryCreate(IDataObject dataObject, out IList<IInputFile> inputFiles);
    }
}
