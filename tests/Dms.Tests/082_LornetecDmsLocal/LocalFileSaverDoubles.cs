using System;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.Dms.Tests;

// Doubles for the LocalFileSaver's Windows services, shared by the local and Worldox tests.

/// <summary>Runs everything on the calling thread.</summary>
internal sealed class InlineDispatcher : IDispatcherWrapper
{
    public T Run<T>(Func<T> func) => func();
    public void Run(Action action) => action();
    public bool CheckAccess() => true;
}

/// <summary>A save dialog that answers <c>answer</c> and records where and with which name it was opened.</summary>
internal sealed class FakeSaveDialog(string answer) : ISaveFileDialogService
{
    public string? InitialDirectory { get; private set; }
    public string? InitialFileName { get; private set; }

    public string GetPathFromDialog(string windowTitle, string initialFilename, string forceExtension, string? initialDirectory = null, bool preferForegroundActivation = false)
    {
        InitialDirectory = initialDirectory;
        InitialFileName = initialFilename;
        return answer;
    }
}

internal sealed class FakeLocation : IPreviousWindowsLocationProvider
{
    public string PreviousLocation { get; set; } = "";
}
