/*
 * Subscribes to the upload and download completion events of a COM object and turns each finished
 * upload into a text report. The constructor attaches three handlers through dynamic calls, so the
 * event names are resolved at run time. The two upload handlers format the result code and
 * payload, then pass the text to RaiseEventAreaDataChanged. The download handler has an empty
 * body.
 */
using System;
using System.Globalization;
using System.Text;
using NetDocuments.Client.COM;
using NetDocuments.Client.COM.Interfaces;

namespace Lornetec.Dms.NetDocuments.NdItems
{
    public class ExtensibilityService6EventsSubscriber : EventsSubscriberBase
    {
        /// <summary>
        /// Handlers are attached once per constructed instance, so two subscribers built on the
        /// same object each report every event.
        /// </summary>
        public ExtensibilityService6EventsSubscriber(object comObject)
        {
            this.comObject = comObject;

            // Create a delegate to the callback function
            var delDocumentNewVersionUploadFinished =
                new Action<object, IDocumentNewVersionUploadFinishedEventArg>
                    (DocumentNewVersionUploadResultEvent);
            // Subscribe the subscriber to the event. 
            ((dynamic)comObject).DocumentNewVersionUploadFinishedEvent +=
                delDocumentNewVersionUploadFinished;

            // The dynamic cast defers binding, so a misspelled event name still compiles but
            // throws when this constructor runs.
            var delDocumentsNewVersionUploadFinished =
                new Action<object, IDocumentsNewVersionUploadFinishedEventArg>
                    (DocumentsNewVersionUploadResultEvent);
            ((dynamic)comObject).DocumentsNewVersionUploadFinishedEvent +=
                delDocumentsNewVersionUploadFinished;

            var delDownloadResult =
                new Action<object, IDownloadEventArg>
                    (DownloadResultEvent);
            ((dynamic)comObject).DownloadResultEvent +=
                delDownloadResult;
        }

        /// <summary>
        /// Raised when a download operation has finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="arg">The argument.</param>
        static void DownloadResultEvent(object sender, IDownloadEventArg arg)
        {
        }

        void DocumentNewVersionUploadResultEvent(object sender, IDocumentNewVersionUploadFinishedEventArg arg)
        {
            var builder = new StringBuilder();
            builder.AppendLine(CultureInfo.InvariantCulture,
                $"DocumentNewVersionUploadResultEvent: {builder}");
            // The cast turns the raw result code into an ExtensibilityResult, so a defined value
            // prints by its enum name and an undefined code prints as its number.
            builder.AppendLine(CultureInfo.InvariantCulture,
                $"Result - {(ExtensibilityResult)arg.Result}");
            // The request object is written out through its ToString.
            builder.AppendLine(CultureInfo.InvariantCulture,
                $"DocumentNewVersionUploadDto: - {arg.DocumentNewVersionUploadRequest}");
            // The whole multi-line report is handed to the base notification in one call.
            RaiseEventAreaDataChanged(builder.ToString());
        }

        void DocumentsNewVersionUploadResultEvent(object sender, IDocumentsNewVersionUploadFinishedEventArg arg)
        {
            var builder = new StringBuilder();
            builder.AppendLine(CultureInfo.InvariantCulture,
                $"DocumentsNewVersionUploadResultEvent: {builder}");
            builder.AppendLine(CultureInfo.InvariantCulture,
                $"Result - {(ExtensibilityResult)arg.Result}");
            // The payload here is the whole result collection, again written through ToString.
            builder.AppendLine(CultureInfo.InvariantCulture,
                $"DocumentsNewVersionUploadDto: - {arg.DocumentsNewVersionUploadResultCollection}");
            RaiseEventAreaDataChanged(builder.ToString());
        }
    }
}
