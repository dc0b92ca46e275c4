using System;

namespace Lornetec.Utilities.NetFramework.Windows
{
    /// <summary>
    /// Shows modal message dialogs. parentType names the window type the dialog is placed over;
    /// null places it by default.
    /// </summary>
    public interface IDialogService
    {
        void Info(string msg, Type parentType = null);

        void Error(string msg, Type parentType = null);

        /// <summary>
        /// helpArtUrl links the dialog to a help article.
        /// </summary>
        void Error(string msg, string helpArtUrl);

        void Warn(string msg, Type parentType = null);

        /// <summary>
        /// Shows a warning with a "don't show again" box; onNotShowAgainFunction gets the answer
        /// when the box was ticked.
        /// </summary>
        void Warn(string msg, Action<bool?> onNotShowAgainFunction);

        /// <summary>
        /// Returns true only when the user pressed Yes.
        /// </summary>
        bool? AskYesNoQuestion(string msg, Type parentType = null, string okButtonText = null, string noButtonText = null, Action<bool?> onNotShowAgainFunction = null, string notShowAgainCustomMsg = null, string helpArtUrl = null);
    }
}
