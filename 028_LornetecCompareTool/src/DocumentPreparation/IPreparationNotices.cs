namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Receives structured notices emitted during <see cref="IPreparationStep"/> execution.
/// </summary>
public interface IPreparationNotices
{
    /// <summary>
    /// Publishes a notice.
    /// </summary>
    /// <param name="notice">Structured notice payload.</param>
    void Publish(PreparationNotice notice);
}
