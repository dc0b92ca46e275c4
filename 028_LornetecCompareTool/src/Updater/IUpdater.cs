/*
 * Checks for and runs updates, reporting progress, completion and failure through events;
 * TriggerUpdate uses the Standard strategy unless told otherwise.
 */
namespace Lornetec.CompareTool.Updater;

public interface IUpdater
{
    event EventHandler<UpdateCompleteEventArg>? UpdateCompleted;

    event EventHandler? UpdateFailed;

    event EventHandler<UpdateProgressEventArgs>? UpdateProgressChanged;

    Task<UpdateResult> CheckForUpdateAndReturnNewestAvailableVersion();
    Task<UpdateResult> TriggerUpdate(UpdateStrategy strategy = UpdateStrategy.Standard);
    bool IsUpdatePossible();
    void SetCurrentVersion();
    void RestartApp();
}
