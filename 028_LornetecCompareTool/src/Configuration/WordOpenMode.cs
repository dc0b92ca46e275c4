namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Chosen per user; decides whether Word opens comparisons read-only for review or for editing.
/// </summary>
public enum WordOpenMode
{
    /// <summary>
    /// Open documents in Word for reviewing.
    /// </summary>
    Reviewing,

    /// <summary>
    /// Open documents in Word for editing.
    /// </summary>
    Edit
}
