using System;

namespace Lornetec.CompareRunner.Power;

/// <summary>
/// Raises <see cref="Resumed"/> when the system transitions from a
/// suspend (sleep / hibernate) to a running state.
/// </summary>
public interface IResumeMonitor : IDisposable
{
    /// <summary>
    /// Raised when the system resumes.
    /// </summary>
    event Action Resumed;

    /// <summary>
    /// Starts monitoring for resume.
    /// </summary>
    void Start();
}
