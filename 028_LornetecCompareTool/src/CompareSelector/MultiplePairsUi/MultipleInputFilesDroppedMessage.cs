using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

public class MultipleInputFilesDroppedMessage : ValueChangedMessage<List<IInputFile>>
{
    /// <summary>
    /// The slot the files were dropped on, or <c>null</c> when no slot was given.
    /// </summary>
    public SideViewModel? TargetSlot { get; }

    public MultipleInputFilesDroppedMessage(List<IInputFile> inputFiles, SideViewModel? targetSlot = null)
        : base(inputFiles)
    {
        TargetSlot = targetSlot;
    }
}
