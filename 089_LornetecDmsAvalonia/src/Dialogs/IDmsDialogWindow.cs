using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Avalonia.Dialogs;

/// <summary>
/// A floating (non-modal) DMS dialog window.
/// </summary>
internal interface IDmsDialogWindow : IDisposable
{
    /// <summary>
    /// Whether the dialog was closed because it timed out. False unless an implementation says otherwise.
    /// </summary>
    public bool TimedOut => false;

    /// <summary>
    /// Completes when the window closes, with the rows the user submitted.
    /// </summary>
    Task<IReadOnlyList<JObject>> Completion { get; }
}
