/*
 * Wraps a NetDocuments COM extensibility object and routes its authorization, document-info and
 * download calls through the base executor helpers. Download completion arrives as a COM event,
 * which the handler pushes into a reactive subject. DownloadDocument starts a download, then waits
 * on that subject for the first event whose file path lies under the requested folder, checking
 * each event's status along the way.
 */
using System.Reactive.Linq;

namespace Lornetec.Dms.NetDocuments.NdItems
{
    public class ExtensibilityService3MethodsExecutor : ExtensibilityExecutorBase
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (ExtensibilityService3MethodsExecutor));
        private global::NetDocuments.Client.COM.Interfaces.IExtensibilityService3 _extensibilityService2;
        /// <summary>
        /// Shared by the event handler and every DownloadDocument call, so each waiting download
        /// sees all download events.
        /// </summary>
        private readonly System.Reactive.Subjects.ISubject<global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg> _downloadSubject;

        public ExtensibilityService3MethodsExecutor(dynamic comObject)
        {
            _extensibilityService2 = (global::NetDocuments.Client.COM.Interfaces.IExtensibilityService3) comObject;
            comObject.DownloadResultEvent += new System.Action<object, global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg>(DownloadResultEvent);

            _downloadSubject = new System.Reactive.Subjects.Subject<global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg>();
        }

        /// <summary>
        /// Forwards each event to whatever subscribers the subject has at that moment, on the
        /// thread the COM object raises it on.
        /// </summary>
        private void DownloadResultEvent(object sender, global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg arg)
        {
            Log.Debug($"DownloadResultEvent: {arg}");
            _downloadSubject.OnNext(arg);
        }

        public void SendSetAuthorizationContext(global::NetDocuments.Client.COM.Interfaces.IAuthorizationContext context)
        {
            ExecuteMethod(() => _extensibilityService2.SetAuthorizationContext(context));
        }

        public global::NetDocuments.Client.COM.Interfaces.IGetDocumentInfoResult2 SendGetDocumentInfo2Request(string fullFileName)
        {
            return ExecuteExtensibilityMethod(() => _extensibilityService2.GetDocumentInfo2(fullFileName));
        }

        public global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg DownloadDocument(string localFolderPath, string docId, int? version = null)
        {
            // The Do step runs before Where, so every event emitted is status-checked, even one
            // for another folder. Where keeps paths starting with localFolderPath by ordinal
            // comparison: with C:\Docs, C:\Docs\a.docx passes, D:\b.docx is dropped, and a null
            // FilePath fails the == true test.
            var resultTask = _downloadSubject
                .Do(a => { OnDownload(a, localFolderPath, docId, version); })
                .Where(r => r.FilePath?.StartsWith(localFolderPath, System.StringComparison.Ordinal) == true)
                .FirstAsync();

            //NOTE: While the IExtensibilityService->Download and its EventHandler postcondition all take an int as a parameter,
            //in practice this seems to only work when it is cast to an object ahead of time - somewhere here the passing of the parameter
            //causes it to be passed as a double that the NetDocumentsClient will not recognize and it will break on a type mismatch.
            ExecuteMethod(() => _extensibilityService2.Download(localFolderPath, docId, (object) version, true));

            // Wait subscribes to the pipeline and blocks until the first matching event,
            // rethrowing any exception the status check raises.
            return resultTask.Wait();
        }

        private static void OnDownload(global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg r, string targetPath, string documentId, int? version)
        {
            // A failure is logged with the raw version, but the message passed to the helper shows
            // version 1 when none was given.
            var result = (global::NetDocuments.Client.COM.ExtensibilityResult) r.Result;
            if (result != global::NetDocuments.Client.COM.ExtensibilityResult.Success)
            {
                Log.Error($"$Error downloading file: {documentId}:{version} to {targetPath}, status {result}");
            }

            var error = $"DocumentId: {documentId}, Version: {version ?? 1}, TargetPath: {targetPath}";
            NetDocumentsHelper.EnsureSuccessStatusCode(result, error);
        }
    }
}
