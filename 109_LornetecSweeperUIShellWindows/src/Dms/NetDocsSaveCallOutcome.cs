
/*
 * Lists four outcomes of a save call: saved, cancelled, failed or unknown.
 */
namespace Lornetec.Sweeper.UI.Shell.Windows.Dms;

internal enum NetDocsSaveCallOutcome
{
    Saved,
    Cancelled,
    Failed,
    Unknown,
}
