using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Avalonia.Dialogs;

/// <summary>
/// NotFinished is set when the dialog timed out, never opened or closed without answering.
/// </summary>
internal sealed record DmsDialogResult(IReadOnlyList<JObject> Messages, bool NotFinished)
{
    /// <summary>Empty with <see cref="NotFinished"/> set, what <see cref="DmsDialogWindowHost.Show{TWindow}"/> reports when the dialog
    /// could not be opened or gave no answer in time.</summary>
    public static readonly DmsDialogResult Unanswered = new(Array.Empty<JObject>(), NotFinished: true);
}
