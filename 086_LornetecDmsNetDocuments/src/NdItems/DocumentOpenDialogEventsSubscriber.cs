using System;

using NetDocuments.Client.COM;
using NetDocuments.Client.COM.Interfaces;

using System.Text;

namespace Lornetec.Dms.NetDocuments.NdItems
{
    // Subscribes event handler and raise events on every event notifier
    public class DocumentOpenDialogEventsSubscriber : EventsSubscriberBase
    {
        /// <summary>
        /// Takes the raw COM object rather than a typed interface, so the event hookups below bind
        /// through dynamic dispatch at run time.
        /// </summary>
        public DocumentOpenDialogEventsSubscriber(object comObject)
        {
            this.comObject = comObject;

            // connect COM events with .NET code
            dynamic window = comObject;
            // Handler signatures must match the COM event delegates exactly, or the dynamic +=
            // fails at run time.
            window.OpenResultEvent += new Action<object, IProcessDocumentEventArg>(OpenResultEvent);

            window = comObject;
            // Reassigning window to the same object changes nothing; both handlers end up attached
            // to one dialog.
            window.SelectResultEvent += new Action<object, ISelectEventArg>(SelectResultEvent);
        }

        /// <summary>
        /// Handles OpenResultEvent of IDocumentOpenDialogdesktop
        /// The OnOpenResult or the OnSelectResult event executes after the user chooses a file in the
        /// dialog. Use these events to respond to user selection.
        /// </summary>
        private void OpenResultEvent(object sender, IProcessDocumentEventArg arg)
        {
            // build result message
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("NdOpenResultEvent");
            sb.AppendLine(FormattableString.Invariant($"Result - {(ExtensibilityResult)arg.Result}"));
            sb.AppendLine(FormattableString.Invariant($"FilePath - {arg.FilePath}"));
            // Assumes DocumentInfo is present; a result event without it throws here before
            // anything is raised.
            sb.AppendLine(arg.DocumentInfo.InfoToString());

            // fire event
            RaiseEventAreaDataChanged(sb.ToString());
        }

        /// <summary>
        /// Handles SelectResultEvent of IDocumentOpenDialogdesktop
        /// The OnOpenResult or the OnSelectResult event executes after the user chooses a file in the
        /// dialog. Use these events to respond to user selection.
        /// </summary>
        private void SelectResultEvent(object sender, ISelectEventArg arg)
        {
            // build result message
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SelectResultEvent");
            sb.AppendLine(FormattableString.Invariant($"Result - {(ExtensibilityResult)arg.Result}"));
            // SelectedDocuments is formatted as one line, however many documents were chosen.
            sb.AppendLine(FormattableString.Invariant($"SelectedDocuments - {arg.SelectedDocuments.InfoCollectionToString()}"));

            // fire event
            RaiseEventAreaDataChanged(sb.ToString());
        }
    }
}
