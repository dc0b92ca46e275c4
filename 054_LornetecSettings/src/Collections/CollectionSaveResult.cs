/*
 * Carries a save status, a collection state (Readable by default) and an optional error.
 */
namespace Lornetec.Settings.Collections;

public sealed record class CollectionSaveResult(
    CollectionSaveStatus Status,
    CollectionState State = CollectionState.Readable,
    Exception? Error = null)
{
    /// <summary>
    /// Shared success result with the default state and no error.
    /// </summary>
    public static readonly CollectionSaveResult Saved =
        new CollectionSaveResult(CollectionSaveStatus.Saved);
}
