/*
 * Declares a contract that tries to turn WPF drag-and-drop data into a list of input files.
 */
using System.Collections.Generic;
using System.Windows;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms.NetFramework
{
    public interface IDragAndDropProvider
    {
        bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles);
    }
}
