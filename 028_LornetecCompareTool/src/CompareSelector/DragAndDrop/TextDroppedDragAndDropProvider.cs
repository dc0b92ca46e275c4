/*
 * Accepts dropped Unicode text by writing it to a temporary "textInput.txt" file and returning
 * that file as the only local input. When no Unicode string is present, it returns false and
 * leaves the list null.
 */
using System.Collections.Generic;
using System.Windows;
using Lornetec.Dms.Local;
using Lornetec.Dms.NetFramework;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

public class TextDroppedDragAndDropProvider : IDragAndDropProvider
{
	public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles)
	{
		inputFiles = null;

		if (!dataObject.GetDataPresent("UnicodeText"))
			return false;

		if (dataObject.GetData("UnicodeText") is not string unicodeText)
			return false;

		var tempFile = TempFileFactory.Default.FromContent("textInput.txt", unicodeText);
		inputFiles = [new LocalInputFile(tempFile.FilePath)];
		return true;
	}
}
