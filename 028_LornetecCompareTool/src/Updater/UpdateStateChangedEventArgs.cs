/*
 * Event data telling whether an update is currently in progress.
 */
using System;

namespace Lornetec.CompareTool.Updater;

public class UpdateStateChangedEventArgs(bool isInProgress) : EventArgs()
{
    public bool IsInProgress => isInProgress;
}
