using System;
using Avalonia;
using Avalonia.Controls;

namespace Lornetec.Tabs.Avalonia.Platform
{
    /// <summary>Native held-header movement outcome.</summary>
    internal enum MoveLoopOutcome
    {
        /// <summary>Movement ended by releasing the held input.</summary>
        Completed,
        /// <summary>Movement ended through normal cancellation.</summary>
        Cancelled,
        /// <summary>Movement ended after an exceptional interruption.</summary>
        Aborted,
        /// <summary>Movement could not be started.</summary>
        NotStarted
    }

    /// <summary>Queries and changes window activation.</summary>
    internal interface IWindowActivator
    {
        bool IsActive(Window window);
        void Activate(Window window);
    }

    /// <summary>Runs native held-header window movement.</summary>
    internal interface IWindowMoveLoop
    {
        bool IsSupported { get; }
        /// <summary>
        /// NotStarted means movement never began, so callers cannot rely on any onMoved call.
        /// </summary>
        MoveLoopOutcome Run(Window window, Action<PixelPoint> onMoved);
        /// <summary>
        /// A loop stopped here ends through normal cancellation, which Run reports as Cancelled,
        /// not Aborted.
        /// </summary>
        void Cancel(Window window);
    }
}
