using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

namespace Lornetec.Tabs.Avalonia.Platform;

/// <summary>
/// The uniform Avalonia activation API (IsActive/Activate).
/// </summary>
internal sealed class WindowActivator : IWindowActivator
{
    public bool IsActive(Window window) => window.IsActive;

    public void Activate(Window window) => window.Activate();
}
