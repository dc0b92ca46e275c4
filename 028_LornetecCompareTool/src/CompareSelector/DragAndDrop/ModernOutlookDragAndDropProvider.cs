using System.Collections.Generic;
using System.Windows;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Turns attachments dragged out of the new (web-based) Outlook into input files. Its drops come
/// from a Chromium web view, which marks them with its custom MIME data format and delivers
/// downloadable items as virtual files.
/// </summary>
public class ModernOutlookDragAndDropProvider : IDragAndDropProvider
{
	private const string ChromiumCustomDataFormat = "Chromium Web Custom MIME Data Format";

	public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles)
	{
		inputFiles = null;

		if (!dataObject.GetDataPresent(ChromiumCustomDataFormat))
			return false;

		return VirtualFileDrop.TryRead(dataObject, out inputFiles);
	}
}
