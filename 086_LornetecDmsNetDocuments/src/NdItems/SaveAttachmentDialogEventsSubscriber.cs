/*
 * Subscribes to two attachment-result events on a COM object: the save-attachment dialog result
 * and the upload result. Each handler builds a three-line text report (event name, result,
 * attachment info) and passes it to the base class through RaiseEventAreaDataChanged. The event
 * arguments are read only for display, and no state is kept apart from the comObject reference
 * stored in the constructor.
 */
namespace Lornetec.Dms.NetDocuments.NdItems
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;
    using global::NetDocuments.Client.COM.Interfaces;

    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1124:DoNotUseRegions",
        Justification = "Regions help making code more readable")]
    public class SaveAttachmentDialogEventsSubscriber : EventsSubscriberBase
    {
        public SaveAttachmentDialogEventsSubscriber(dynamic comObject)
        {
            this.comObject = comObject;

            // Both subscriptions need explicit delegate casts, because += on a dynamic member
            // cannot infer a delegate type from a method group.
            comObject.SaveAttachmentDialogResultEvent +=
                (Action<dynamic, IAttachmentOperationResultEventArg>)
                SaveAttachmentDialogResultEvent;

            comObject.UploadAttachmentResultEvent +=
                (Action<dynamic, IAttachmentOperationResultEventArg>)
                UploadAttachmentResultEvent;
        }

        private void SaveAttachmentDialogResultEvent(
            dynamic sender,
            IAttachmentOperationResultEventArg arg)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("SaveAttachmentDialogResultEvent");

            // Casting Result to ExtensibilityResult makes the report show that type's ToString
            // text rather than the raw value.
            stringBuilder.AppendLine(
                CultureInfo.InvariantCulture,
                $"Result - {((global::NetDocuments.Client.COM.ExtensibilityResult)arg.Result).ToString()}");

            // AttachmentInfo is inserted through its own string conversion, so the detail shown
            // depends on that type's ToString.
            stringBuilder.AppendLine(
                CultureInfo.InvariantCulture,
                $"AttachmentInfo - {arg.AttachmentInfo}");

            RaiseEventAreaDataChanged(stringBuilder.ToString());
        }

        /// <summary>
        /// Builds the same report layout as the save-dialog handler, and only the first line
        /// differs, so log readers can tell the two events apart.
        /// </summary>
        private void UploadAttachmentResultEvent(
            dynamic sender,
            IAttachmentOperationResultEventArg arg)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("UploadAttachmentResultEvent");

            stringBuilder.AppendLine(
                CultureInfo.InvariantCulture,
                $"Result - {((global::NetDocuments.Client.COM.ExtensibilityResult)arg.Result).ToString()}");

            stringBuilder.AppendLine(
                CultureInfo.InvariantCulture,
                $"AttachmentInfo - {arg.AttachmentInfo}");

            // This is the only output, so a subscriber on the base class event sees the report and
            // nothing else.
            RaiseEventAreaDataChanged(stringBuilder.ToString());
        }
    }
}
