namespace Lornetec.CompareRunner.Power;

/// <summary>
/// Fans multiple <see cref="IResumeMonitor"/> implementations into one instance so callers
/// don't have to subscribe to several. Each inner monitor's <see cref="IResumeMonitor.Resumed"/>
/// is forwarded to this instance's <see cref="Resumed"/>; <see cref="Start"/> and
/// <see cref="Dispose"/> cascade to every inner monitor.
/// </summary>
internal sealed class CompositeResumeMonitor : IResumeMonitor
{
    private readonly IReadOnlyList<IResumeMonitor> inner;

    /// <summary>
    /// Subscribes once here rather than in Start, so forwarding works for events raised before or
    /// after Start. Duplicate entries would forward the same event twice.
    /// </summary>
    public CompositeResumeMonitor(params IResumeMonitor[] inner)
    {
        this.inner = inner;
        foreach (IResumeMonitor m in this.inner)
        {
            m.Resumed += OnInnerResumed;
        }
    }

    public event Action? Resumed;

    public void Start()
    {
        foreach (IResumeMonitor m in inner)
        {
            m.Start();
        }
    }

    /// <summary>
    /// Inner handlers are not unsubscribed; each inner Dispose is relied on to stop raising.
    /// </summary>
    public void Dispose()
    {
        foreach (IResumeMonitor m in inner)
        {
            m.Dispose();
        }
    }

    /// <summary>
    /// Every inner event is forwarded, so one resume seen by both monitors can raise Resumed twice.
    /// </summary>
    private void OnInnerResumed() => Resumed?.Invoke();
}
