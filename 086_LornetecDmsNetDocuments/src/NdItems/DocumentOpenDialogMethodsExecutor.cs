using System.Linq;

using Lornetec.Dms.NetDocuments.Adapters;

using log4net;

using NetDocuments.Client.COM.Interfaces;

namespace Lornetec.Dms.NetDocuments.NdItems
{
    // Wraps IDocumentOpenDialog methods
    public class DocumentOpenDialogMethodsExecutor : ExtensibilityExecutorBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DocumentOpenDialogMethodsExecutor));

        private readonly IDocumentOpenDialog documentOpenCom;

        /// <summary>
        /// Accepts an untyped object so callers can pass the COM instance as received; the cast
        /// happens once here.
        /// </summary>
        public DocumentOpenDialogMethodsExecutor(object documentOpenCom)
        {
            // Going through dynamic lets the COM runtime resolve the interface; a wrong object
            // fails here, at construction, not on the first call.
            this.documentOpenCom = (IDocumentOpenDialog)(dynamic)documentOpenCom;
        }

        /// <summary>
        /// Sends authorization context to the Web-Server for initializing of the session.
        /// The Open or the Select method can return an error if the right authorization context
        /// was not sent.
        /// </summary>
        /// <param name="context">Indicates the authorization context that is used to open or select
        /// a document.</param>
        public void SendSetAuthorizationContext(IAuthorizationContext context)
        {
            // Sends authorization context to the Web-Server.
            ExecuteMethod(() => documentOpenCom.SetAuthorizationContext(context));
        }

        /// <summary>
        /// Sends open request
        /// This method opens a file dialog that enables users to browse and select a file stored in NetDocuments.
        /// When the user selects a file, the File dialog closes and the selected document is opened in the appropriate
        /// desktop application. IDocumentOpenDialogdesktop
        /// This method applies to a "desktop" product - NetDocuments for Desktop
        /// By default the Open method prompts users to open the file as read-write. Users are prompted to create a
        /// new version of the file when they attempt to save changes. In addition, the user's action saving of the
        /// file as a new version is logged by the system.
        /// </summary>
        /// <param name="navigationPath">Path from NetDocuments to navigate to.
        /// For example:
        /// /CAB/RepositoryProfile/DOCS_WORKING/Inbox
        /// CAB/RepositoryProfile/DOCS_WORKING/Inbox
        /// /CAB/RepositoryProfile/DOCS_WORKING
        /// Note that if the Browse local option was selected before the dialog was closed,
        /// NetDocumets will navigate to the most recently accessed location the next time the dialog is opened.
        /// If a path is provided, it takes precedence over the most recent path.</param>
        /// <param name="fileTypes">A comma-separated list of file types to show in the
        /// Open dialog as links.</param>
        /// <param name="showBrowseLocal">A value that indicates whether to display of
        /// a Browse local option.</param>
        /// <param name="allowMultiSelection">A value that indicates whether a user can
        /// select more than one file. If allowMultiSelect is disabled, the Open Dialog box
        /// will not have a right hand panel with a selected items list.</param>
        /// <param name="parentWindowHandle">The identifier of the hWND parent window. Used to
        /// tell the NetDocuments Dialog over which window to open.</param>
        /// <param name="raiseEvent">If true, we should raise an event after processing the
        /// dialog.
        /// Then WaitStatusChanged method will return state = Waiting until the first OpenResult
        /// or OpenSelectResult event occurs.
        /// If false, SyncStatus method will return ResultsReady instead of Waiting.
        /// Typically set this to false, unless using DMS with events.</param>
        public void SendOpenRequest(string navigationPath, string fileTypes, bool showBrowseLocal, bool allowMultiSelection, int? parentWindowHandle, bool raiseEvent)
        {
            // Sends a request to open a file with IDocumentOpenDialog.Open method.
            ExecuteMethod(() => documentOpenCom.Open(navigationPath, fileTypes, showBrowseLocal, allowMultiSelection, parentWindowHandle, raiseEvent, false));
        }

        /// <summary>
        /// Waits result of the Open method
        /// </summary>
        /// <returns>Returns descriptors of the opened documents.</returns>
        public System.Collections.Generic.IEnumerable<NetDocsFileDescriptor> WaitOpenResult()
        {
            // Polls every 50 ms for up to 3600000 ms (one hour, 72000 polls at most) until the
            // dialog reports results; past that, Waiter raises "Timeout exceeded.".
            Waiter.For(() => documentOpenCom.CheckResult().ResultsReady, TimeConstants.DIALOG_WAIT_TIME, "Timeout exceeded.", 50);

            // CheckResult is called again rather than reused, so the items returned are those read
            // after readiness, not the snapshot used for polling.
            return documentOpenCom
                .CheckResult()
                .Cast<IOpenResult>()
                .Select(f => NetDocsFileDescriptor.FromDocumentInfo(f.DocumentInfo));
        }

        /// <summary>
        /// Sends select request
        /// This method provides a means to open a file dialog within an iframe.
        /// SelectOrRedirectEx displays NetDocuments options and a NetDocuments Open dialog
        /// box in an iframe <see cref="https://msdn.microsoft.com/en-us/library/ms535449(v=vs.85).aspx"/>
        /// .Users can search for, select, and open a file as they normally would in the NetDocuments dialogs.
        /// However, instead of opening the file in its native application, the file is returned
        /// to the host program to be used as the application wants to utilize it.
        /// SelectOrRedirectEx is designed for applications that do not want the file opened in the native application.
        /// For example, when adding an attachment to an email, a host program may want the file content seamlessly uploaded
        /// into the native file picker controls instead of the NetDocuments desktop being opened. Use SelectOrRedirectEx
        /// in this situation.
        /// Several combinations of parameters are possible. Depending on specified parameters dialog look like dissimilar.
        /// This method applies to a "not desktop" applications.
        /// </summary>
        /// <param name="dialogTitle">A value that represents title of the select dialog.</param>
        /// <param name="selectButtonCaption">Text of the Select button to be displayed on the dialog.</param>
        /// <param name="fileTypes">A comma-separated list of file types to show in the dialog as links.</param>
        /// <param name="supportMultiSelection">A value that indicates whether dialog should allow multiple file selection or not.
        /// If dialog does not allow multiple file selection the right pane of the custom dialog will be disabled and
        /// "Browse Local" option removed from left panel menu.</param>
        /// <param name="parentWindowHandle">The identifier of the hWND parent window. Used to tell the NetDocuments Dialog
        /// over which window to open.</param>
        /// <param name="raiseEvent">If true, we should raise an event after processing the dialog. Then WaitStatusChanged
        /// method will return state = Waiting until the first OpenResult or OpenSelectResult event occurs.
        /// If false, SyncStatus method will return ResultsReady instead of Waiting. Typically set this to false,
        /// unless using DMS with events</param>
        /// <returns>Returns IDocumentInfoCollection - collection of selected Document objects.</returns>
        public IDocumentInfoCollection SendSelectRequest(
            string dialogTitle,
            string selectButtonCaption,
            string fileTypes,
            bool supportMultiSelection,
            int? parentWindowHandle,
            bool raiseEvent)
        {
            // Sends a request to select a file with IDocumentOpenDialog.Select method.
            ExecuteMethod(() => documentOpenCom.Select(dialogTitle, selectButtonCaption, fileTypes, supportMultiSelection, parentWindowHandle, raiseEvent, false));

            // Wait select result of IDocumentOpenDialog.
            return WaitSelectResult();
        }

        /// <summary>
        /// Waits result of the Select method.
        /// </summary>
        /// <returns>Returns IDocumentInfoCollection - collection of selected Document objects.</returns>
        private IDocumentInfoCollection WaitSelectResult()
        {
            // Same one-hour limit and 50 ms interval as the open wait; note the select result
            // exposes ResultReady, not ResultsReady.
            Waiter.For(() => documentOpenCom.CheckSelectResult().ResultReady, TimeConstants.DIALOG_WAIT_TIME, "Timeout exceeded.", 50);

            // Re-read after the wait so the result object reflects the finished dialog state.
            ISelectResult result = documentOpenCom.CheckSelectResult();

            // Checks the result code before returning documents, so a cancelled or failed select
            // surfaces as an exception instead of an empty collection.
            NetDocumentsHelper.EnsureSuccessStatusCode((global::NetDocuments.Client.COM.ExtensibilityResult)result.Result);

            return result.SelectedDocuments;
        }

        /// <summary>
        /// Sends open as readonly request
        /// This method is used to open and read a file without creating a new version when the file is closed, saved,
        /// or printed. If OpenAsReadonly is used and users attempt to save changes, they are prompted to save
        /// the document as a new file (Save As). This method applies to a "desktop" product - NetDocuments for Desktop.
        /// </summary>
        /// <param name="navigationPath">Path from NetDocuments to navigate to. For example:
        /// /CAB/RepositoryProfile-div_id/DOCS_WORKING/Inbox
        /// CAB/RepositoryProfile-div_id/DOCS_WORKING/Inbox
        /// /CAB/RepositoryProfile-div_id/DOCS_WORKING
        /// Note that if the Browse local option was selected before the dialog was closed, NetDocumets will navigate
        /// to the most recently accessed location the next time the dialog is opened. If a path is provided,
        /// it takes precedence over the most recent path.</param>
        /// <param name="fileTypes">A comma-separated list of file types to show in the dialog as links</param>
        /// <param name="showBrowseLocal">A value that indicates whether to display a Browse local option</param>
        /// <param name="parentWindowHandle">The identifier of the hWND parent window. Used to tell the NetDocuments
        /// Dialog over which window to open.</param>
        /// <param name="raiseEvent">if true, we should raise an event after processing the dialog. Then
        /// WaitStatusChanged method will return state = Waiting until the first OpenResult or OpenSelectResult
        /// event occurs. If false, SyncStatus method will return ResultsReady instead of Waiting.
        /// Typically set this to false, unless using DMS with events</param>
        /// <param name="doNotShowActivity">Used to set the state of the Document Activity checkbox at the bottom of the
        /// OpenDoc dialog. By default, Document Activity is enabled and documents are logged when users modify
        /// the contents of a document and save it as a new version using a NetDocuments dialog.
        /// Users can disable Document Activity by unchecking the option.</param>
        public void SendOpenAsReadonlyRequest(
            string navigationPath,
            string dialogTitle,
            string fileTypes,
            bool showBrowseLocal,
            bool allowMultiSelection,
            int? parentWindowHandle,
            bool raiseEvent,
            bool doNotShowActivity)
        {
            // Sends request to open a file
            ExecuteMethod(
                () => documentOpenCom.OpenAsReadonly(
                    navigationPath,
                    dialogTitle,
                    fileTypes,
                    showBrowseLocal,
                    allowMultiSelection,
                    parentWindowHandle,
                    raiseEvent,
                    doNotShowActivity));
        }
    }
}
