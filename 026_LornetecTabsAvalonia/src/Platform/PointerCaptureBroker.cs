using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;

namespace Lornetec.Tabs.Avalonia.Platform;

/// <summary>
/// Avalonia's seam implementation: pointer capture keeps delivering to the
/// capture target across Avalonia-native windows via
/// <c>SupportsRetainedCaptureAcrossWindows</c>.
/// </summary>
internal sealed class PointerCaptureBroker : IPointerCaptureBroker
{
    /// <summary>
    /// Reported as true unconditionally for this implementation.
    /// </summary>
    public bool SupportsRetainedCaptureAcrossWindows => true;

    /// <summary>
    /// Passing a null target releases capture, as Release does.
    /// </summary>
    public void Capture(IPointer pointer, IInputElement? target) => pointer.Capture(target);

    public void Release(IPointer pointer) => pointer.Capture(null);
}
