using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Local;
using Lornetec.Dms.NetFramework;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Turns files dropped from File Explorer (or any source offering a file list) into local input files.
/// </summary>
public class FileExplorerDragAndDropProvider : IDragAndDropProvider
{
	public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles)
	{
		inputFiles = null;

		if (!dataObject.GetDataPresent(DataFormats.FileDrop))
			return false;

		// Dropped folders are not comparable documents, so only existing files are taken; a drop
		// of folders alone is left to the other providers.
		if (dataObject.GetData(DataFormats.FileDrop) is not string[] paths)
			return false;

		var files = paths.Where(File.Exists).ToList();
		if (files.Count == 0)
			return false;

		inputFiles = files.Select(path => (IInputFile)new LocalInputFile(path)).ToList();
		return true;
	}
}
