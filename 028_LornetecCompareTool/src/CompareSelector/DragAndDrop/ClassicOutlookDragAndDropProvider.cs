using System.Collections.Generic;
using System.Windows;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Turns messages and attachments dragged out of classic (desktop) Outlook into input files. Outlook
/// marks its drops with its own "RenPrivate…" formats and delivers the items as virtual files.
/// </summary>
public class ClassicOutlookDragAndDropProvider : IDragAndDropProvider
{
	private const string OutlookMessagesFormat = "RenPrivateMessages";
	private const string OutlookItemFormat = "RenPrivateItem";

	public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles)
	{
		inputFiles = null;

		if (!dataObject.GetDataPresent(OutlookMessagesFormat) && !dataObject.GetDataPresent(OutlookItemFormat))
			return false;

		return VirtualFileDrop.TryRead(dataObject, out inputFiles);
	}
}
