using Microsoft.Win32;

namespace Lornetec.CompareRunner.Power;

/// <summary>
/// Subscribes to <see cref="SystemEvents.PowerModeChanged"/> and raises
/// <see cref="IResumeMonitor.Resumed"/> on the <see cref="PowerModes.Resume"/> transition.
/// Ignores <see cref="PowerModes.Suspend"/>. The event is raised on whatever thread
/// <see cref="SystemEvents"/> uses; subscribers should marshal onto their own queue.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class WindowsResumeMonitor : IResumeMonitor
{
    public event Action? Resumed;

    private bool subscribed;

    public void Start()
    {
        // Start is not guarded; calling it twice subscribes twice and raises Resumed twice per
        // resume.
        SystemEvents.PowerModeChanged += OnPowerModeChanged;
        subscribed = true;
    }

    private void OnPowerModeChanged(object? sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Resume)
        {
            Resumed?.Invoke();
        }
    }

    public void Dispose()
    {
        // Makes Dispose a no-op before Start and on repeated calls.
        if (!subscribed)
        {
            return;
        }

        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        subscribed = false;
    }
}
