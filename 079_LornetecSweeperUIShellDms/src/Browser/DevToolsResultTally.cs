namespace Lornetec.Sweeper.UI.Shell.Dms.Browser;

/// <summary>
/// Tallies the renderer's <c>Storage.clearDataForOrigin</c> command results
/// to know which origins were confirmed cleared.
/// </summary>
/// <remarks>
/// Results may arrive on another thread, so every access is locked.
/// <see cref="AllReported"/> is resolved only once the tally is sealed and
/// every submitted request has reported.
/// </remarks>
internal sealed class DevToolsResultTally
{
    private readonly object m_lock = new();
    /// <summary>
    /// Holds the ids awaiting a result. A repeated id collapses into one entry, so only one answer
    /// is awaited for it.
    /// </summary>
    private readonly HashSet<int> m_pending = [];

    /// <summary>
    /// Continuations run asynchronously, so completing this under m_lock never runs the caller's
    /// continuation while the lock is held.
    /// </summary>
    private readonly TaskCompletionSource m_allReported =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    private int m_succeeded;
    private bool m_sealed;

    /// <summary>
    /// Gets the task completed once every submitted request has reported.
    /// </summary>
    /// <value>The task to await.</value>
    public Task AllReported => m_allReported.Task;

    /// <summary>
    /// Gets the number of requests that reported success.
    /// </summary>
    /// <value>The count of successful requests.</value>
    public int Succeeded
    {
        get
        {
            lock (m_lock)
            {
                return m_succeeded;
            }
        }
    }

    /// <summary>
    /// Records a command the renderer accepted, so the run waits for its
    /// answer.
    /// </summary>
    /// <param name="messageId">
    /// The id the method invocation returned.
    /// </param>
    public void Submitted(int messageId)
    {
        lock (m_lock)
        {
            m_pending.Add(messageId);
        }
    }

    /// <summary>
    /// Declares that as many requests as will be submitted were submitted.
    /// </summary>
    public void Seal()
    {
        lock (m_lock)
        {
            // Sealing more than once is harmless. Sealing with nothing pending completes the run
            // at once, for example when every origin was rejected or none was given.
            m_sealed = true;

            ResolveIfComplete();
        }
    }

    /// <summary>
    /// Records a renderer response. A response that carries no submitted id
    /// is ignored, so a stray one can neither count nor hold the run.
    /// </summary>
    /// <param name="messageId">The id the method invocation returned.</param>
    /// <param name="success">Whether the engine accepted the command.</param>
    public void Reported(int messageId, bool success)
    {
        lock (m_lock)
        {
            // A result for an unknown id, or a second result for the same id, finds nothing to
            // remove and is dropped.
            if (!m_pending.Remove(messageId))
            {
                return;
            }

            if (success)
            {
                m_succeeded++;
            }

            ResolveIfComplete();
        }
    }

    /// <summary>
    /// Resolves <see cref="AllReported"/> once sealed and every submitted
    /// request has reported. Called under the lock.
    /// </summary>
    private void ResolveIfComplete()
    {
        if (m_sealed && m_pending.Count == 0)
        {
            m_allReported.TrySetResult();
        }
    }
}
