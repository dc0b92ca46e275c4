/*
 * Creates a set of COM-style objects by name, keeps them in fields, and wraps each in executor and
 * subscriber helpers that other code in the assembly reaches through the internal getters.
 * Initialize drives the flow: it builds a name-to-assigner map, creates one object per name with
 * its assigner storing it in a field, then creates the authorization context, and finally builds
 * the wrappers around the stored objects. Diagnostic events from several subscribers all go to one
 * debug logger. When the authorization context reports a state change, or after a login request,
 * the current context is pushed to four of the wrapped objects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.NetDocuments.NdItems;
using System.Linq;
using System.Text;
using log4net;

namespace Lornetec.Dms.NetDocuments
{
    /// <summary>
    /// Used as a single shared instance through GetInstance; its wrapper fields stay null until
    /// Initialize has completed.
    /// </summary>
    internal class NetDocsComWrapper
    {
        /// <summary>
        /// Raw objects created in Initialize, each filled by its matching Assign method; the
        /// wrappers below are built from these values.
        /// </summary>
        object authorizationContext;
        object documentOpenDialog;
        object documentSaveDialog;
        object saveAttachmentDialog;
        object extensibilityService6;

        object echoingDataService;
        object connectionModeChanged;

        /// <summary>
        /// Created once when the type is first used, so every caller of GetInstance shares the same
        /// fields and initialized flag.
        /// </summary>
        static readonly NetDocsComWrapper instance = new NetDocsComWrapper();
        /// <summary>
        /// Logger named after the declaring type found by reflection; only OnAreaDataChanged writes
        /// to it.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static NetDocsComWrapper GetInstance() { return instance; }

        BaseAuthorizationContextMethodExecutor authorizationContextMethodExecutor;
        internal BaseAuthorizationContextMethodExecutor GetAuthorizationContextMethodExecutor() { return authorizationContextMethodExecutor; }
        void SetAuthorizationContextMethodExecutor(BaseAuthorizationContextMethodExecutor a) { authorizationContextMethodExecutor = a; }

        AuthorizationContextEventsSubscriber authorizationContextEventsSubscriber;
        internal AuthorizationContextEventsSubscriber GetAuthorizationContextEventsSubscriber() { return authorizationContextEventsSubscriber; }
        void SetAuthorizationContextEventsSubscriber(AuthorizationContextEventsSubscriber a) { authorizationContextEventsSubscriber = a; }

        DocumentOpenDialogMethodsExecutor documentOpenDialogMethodsExecutor;
        internal DocumentOpenDialogMethodsExecutor GetDocumentOpenDialogMethodsExecutor() { return documentOpenDialogMethodsExecutor; }
        void SetDocumentOpenDialogMethodsExecutor(DocumentOpenDialogMethodsExecutor a) { documentOpenDialogMethodsExecutor = a; }

        DocumentOpenDialogEventsSubscriber documentOpenDialogEventsSubscriber;
        internal DocumentOpenDialogEventsSubscriber GetDocumentOpenDialogEventsSubscriber() { return documentOpenDialogEventsSubscriber; }
        void SetDocumentOpenDialogEventsSubscriber(DocumentOpenDialogEventsSubscriber a) { documentOpenDialogEventsSubscriber = a; }

        DocumentSaveDialogMethodsExcecutor documentSaveDialogMethodsExecutor;
        internal DocumentSaveDialogMethodsExcecutor GetDocumentSaveDialogMethodsExecutor() { return documentSaveDialogMethodsExecutor; }
        void SetDocumentSaveDialogMethodsExecutor(DocumentSaveDialogMethodsExcecutor a) { documentSaveDialogMethodsExecutor = a; }

        ExtensibilityService6MethodsExecutor extensibilityService6MethodsExecutor;
        internal ExtensibilityService6MethodsExecutor GetExtensibilityService6MethodsExecutor() { return extensibilityService6MethodsExecutor; }
        void SetExtensibilityService6MethodsExecutor(ExtensibilityService6MethodsExecutor a) { extensibilityService6MethodsExecutor = a; }

        ExtensibilityService6EventsSubscriber extensibilityService6EventsSubscriber;
        internal ExtensibilityService6EventsSubscriber GetExtensibilityService6EventsSubscriber() { return extensibilityService6EventsSubscriber; }
        void SetExtensibilityService6EventsSubscriber(ExtensibilityService6EventsSubscriber a) { extensibilityService6EventsSubscriber = a; }

        EchoingDataServiceMethodsExecutor echoingDataServiceMethodsExecutor;
        internal EchoingDataServiceMethodsExecutor GetEchoingDataServiceMethodsExecutor() { return echoingDataServiceMethodsExecutor; }
        void SetEchoingDataServiceMethodsExecutor(EchoingDataServiceMethodsExecutor a) { echoingDataServiceMethodsExecutor = a; }

        SaveAttachmentDialogEventsSubscriber saveAttachmentDialogEventsSubscriber;
        internal SaveAttachmentDialogEventsSubscriber GetSaveAttachmentDialogEventsSubscriber() { return saveAttachmentDialogEventsSubscriber; }
        void SetSaveAttachmentDialogEventsSubscriber(SaveAttachmentDialogEventsSubscriber a) { saveAttachmentDialogEventsSubscriber = a; }

        SaveAttachmentDialogMethodsExecutor saveAttachmentDialogMethodsExecutor;
        internal SaveAttachmentDialogMethodsExecutor GetSaveAttachmentDialogMethodsExecutor() { return saveAttachmentDialogMethodsExecutor; }
        void SetSaveAttachmentDialogMethodsExecutor(SaveAttachmentDialogMethodsExecutor a) { saveAttachmentDialogMethodsExecutor = a; }
        
        NdItems.OfflineModeEventSubscriber connectionModeEventsSubscriber;
        internal NdItems.OfflineModeEventSubscriber GetConnectionModeEventsSubscriber() { return connectionModeEventsSubscriber; }
        void SetConnectionModeEventsSubscriber(NdItems.OfflineModeEventSubscriber a) { connectionModeEventsSubscriber = a; }

        NdItems.OfflineModeMethodExecutor connectionModeMethodsExecutor;
        internal NdItems.OfflineModeMethodExecutor GetConnectionModeMethodsExecutor() { return connectionModeMethodsExecutor; }
        void SetConnectionModeMethodsExecutor(NdItems.OfflineModeMethodExecutor a) { connectionModeMethodsExecutor = a; }

        /// <summary>
        /// Maps each type name to the callback that receives the created object; the two entries
        /// with an identity lambda create an object that is kept only in instances and stored in no
        /// field.
        /// </summary>
        Dictionary<String, Func<object, object>> instanceAssigners;
        /// <summary>
        /// Holds every object created by CreateInstance, including the authorization context.
        /// </summary>
        List<object> instances;
        /// <summary>
        /// Set only as the last step of Initialize, so a run that throws part way leaves it false
        /// and the next call starts over with new objects.
        /// </summary>
        bool initialized = false;

        public void Initialize()
        {

            // Returns without doing anything when the service is not installed, which leaves every
            // wrapper null, or when an earlier call already finished.
            if (!NetDocuments.NetDocsService.IsNetDocInstalled() || initialized)
                return;
            instances = new List<object>();
            instanceAssigners = new Dictionary<string, Func<object, object>> { { "ndOffice.ExtensibilityService", x => x }, { "NetDocuments.ExtensibilityInformation", x => x }, { "NetDocuments.DocumentOpenDialog", AssignDocumentOpenDialog }, { "NetDocuments.DocumentSaveDialog", AssignDocumentSaveDialog }, { "NetDocuments.ExtensibilityService6", AssignExtensibilityService6 }, { "ndOffice.EchoingDataService", AssignEchoingDataService }, { "NetDocuments.SaveAttachmentDialog", AssignSaveAttachmentDialog }, { "NetDocuments.ConexionModeChanged", AssignConnectionModeChanged } };
            // Creates the objects in the map's enumeration order; the wrappers below need the
            // fields these calls fill, so this loop has to come first.
            foreach (KeyValuePair<string, Func<object, object>> f in instanceAssigners)
            {
                CreateInstance(f.Key, f.Value);
            }
            // Creates and wires the authorization context outside the map, before the dialog and
            // service wrappers are built.
            InitializeAuthorizationContext();

            // Each executor and subscriber pair wraps the same underlying object, passed as
            // dynamic so member calls on it are bound at run time.
            SetDocumentOpenDialogMethodsExecutor(new DocumentOpenDialogMethodsExecutor((dynamic)documentOpenDialog));
            SetDocumentOpenDialogEventsSubscriber(new DocumentOpenDialogEventsSubscriber((dynamic)documentOpenDialog));
            // The open dialog, extensibility service and connection-mode subscribers, plus the
            // authorization one, all feed OnAreaDataChanged, so their event data ends up in the
            // same debug log.
            GetDocumentOpenDialogEventsSubscriber().EventAreaDataChanged += OnAreaDataChanged;
            SetDocumentSaveDialogMethodsExecutor(new DocumentSaveDialogMethodsExcecutor((dynamic)documentSaveDialog));
            SetSaveAttachmentDialogMethodsExecutor(new SaveAttachmentDialogMethodsExecutor((dynamic)saveAttachmentDialog));
            SetExtensibilityService6MethodsExecutor(new ExtensibilityService6MethodsExecutor((dynamic)extensibilityService6));
            SetExtensibilityService6EventsSubscriber(new ExtensibilityService6EventsSubscriber((dynamic)extensibilityService6));
            GetExtensibilityService6EventsSubscriber().EventAreaDataChanged += OnAreaDataChanged;
            SetConnectionModeEventsSubscriber(new NdItems.OfflineModeEventSubscriber((dynamic)connectionModeChanged));
            GetConnectionModeEventsSubscriber().EventAreaDataChanged += OnAreaDataChanged;
            SetConnectionModeMethodsExecutor(new NdItems.OfflineModeMethodExecutor((dynamic)connectionModeChanged));
            SetEchoingDataServiceMethodsExecutor(new EchoingDataServiceMethodsExecutor((dynamic)echoingDataService));
            initialized = true;
        }
        /// <summary>
        /// Pushes the current authorization context, read from the events subscriber, to the open
        /// dialog, save dialog, extensibility service and attachment dialog executors; the echoing
        /// and connection-mode objects are not sent it.
        /// </summary>
        private void SendAuthorizationContext()
        {
            // Runs only when no assigner in the map is null; it reads instanceAssigners, so
            // Initialize must have built the map first.
            if (instanceAssigners.Values.All(c => c != default(Func<object, object>)))
            {
                GetDocumentOpenDialogMethodsExecutor().SendSetAuthorizationContext(GetAuthorizationContextEventsSubscriber().AuthorizationContext);
                GetDocumentSaveDialogMethodsExecutor().SendSetAuthorizationContext(GetAuthorizationContextEventsSubscriber().AuthorizationContext);
                GetExtensibilityService6MethodsExecutor().SendSetAuthorizationContext(GetAuthorizationContextEventsSubscriber().AuthorizationContext);
                GetSaveAttachmentDialogMethodsExecutor().SendSetAuthorizationContext(GetAuthorizationContextEventsSubscriber().AuthorizationContext);
            }
        }
        /// <summary>
        /// Uses the same CreateInstance path as the map entries, so the context is also added to
        /// instances.
        /// </summary>
        private void InitializeAuthorizationContext()
        {
            CreateInstance("NetDocuments.AuthorizationContext", AssignAuthorizationContext);
            SetAuthorizationContextMethodExecutor(new AuthorizationContextMethodExecutor((dynamic)authorizationContext));
            SetAuthorizationContextEventsSubscriber(new AuthorizationContextEventsSubscriber((dynamic)authorizationContext));
            GetAuthorizationContextEventsSubscriber().EventAreaDataChanged += OnAreaDataChanged;
            // From here on each state change of the context calls SendAuthorizationContext, which
            // reads the other executors through their getters.
            GetAuthorizationContextEventsSubscriber().ObjectStateChange += SendAuthorizationContext;
        }

        /// <summary>
        /// Obtains the object for typeName through TypeHelper, hands it to the callback, which for
        /// most names stores it in a field, and then records it in instances; the callback's return
        /// value is ignored.
        /// </summary>
        void CreateInstance(string typeName, Func<object, object> func)
        {
            object f = TypeHelper.GetInstance(typeName);
            func(f);
            instances.Add(f);
        }
        /// <summary>
        /// Writes one debug entry of two lines: the local time at which the event arrived, then the
        /// event data.
        /// </summary>
        void OnAreaDataChanged(string data)
        {
            StringBuilder f = new StringBuilder();
            f.AppendLine(DateTime.Now.ToString());
            f.AppendLine(data);
            log.Debug(f.ToString());
        }
        /// <summary>
        /// Each Assign method stores its argument in the matching field and returns it, fitting the
        /// Func&lt;object, object&gt; shape the map requires.
        /// </summary>
        object AssignDocumentOpenDialog(object x) { return documentOpenDialog = x; }

        object AssignDocumentSaveDialog(object x) { return documentSaveDialog = x; }

        object AssignExtensibilityService6(object x) { return extensibilityService6 = x; }

        object AssignEchoingDataService(object x) { return echoingDataService = x; }

        object AssignSaveAttachmentDialog(object x) { return saveAttachmentDialog = x; }

        object AssignConnectionModeChanged(object x) { return connectionModeChanged = x; }

        object AssignAuthorizationContext(object x) { return authorizationContext = x; }

        /// <summary>
        /// Requires a completed Initialize, since the authorization executor is only set there. For
        /// example, a window handle of 1234 reaches the executor as an int? holding 1234.
        /// </summary>
        public void SendLoginRequest(string username, string password, int parentWindowHandle)
        {
            // The parent window handle is always wrapped as a non-null int, and the final flag is
            // always false.
            GetAuthorizationContextMethodExecutor().SendLoginRequest("Lornetec", username, password, new Nullable<int>(parentWindowHandle), false);
            // After the request, the current authorization context is pushed to the other wrapped
            // objects, in addition to any push triggered by the context's own state-change event.
            SendAuthorizationContext();
        }

    }

}
