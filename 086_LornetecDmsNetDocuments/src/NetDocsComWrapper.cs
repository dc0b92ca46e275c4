/*
 * Creates a fixed set of COM objects by ProgID and wraps each one in method-executor and
 * event-subscriber objects that the rest of the program reaches through one shared instance.
 * Initialize has to run before any executor property is read. It creates the dialog and service
 * objects first, then the authorization context, then the wrappers. When the authorization context
 * reports a state change, the current context is pushed to the dialog executors. Area data raised
 * by any subscriber is written to the debug log with a timestamp.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Lornetec.Dms.NetDocuments.NdItems;
using log4net;

namespace Lornetec.Dms.NetDocuments
{
    internal class NetDocsComWrapper
    {
        /// <summary>
        /// Created when the type is first used. Callers reach it only through Instance, so every
        /// caller shares the same COM objects and wrappers.
        /// </summary>
        private static readonly NetDocsComWrapper                   s_Instance =
                                                                                           new NetDocsComWrapper();
        private static readonly ILog                                s_Logger =
                                                                                           LogManager.GetLogger(
                                                                                               typeof(NetDocsComWrapper));

        /// <summary>
        /// These wrapper properties are null until Initialize completes. They stay null if the
        /// component is not installed, because Initialize then returns early.
        /// </summary>
        internal BaseAuthorizationContextMethodExecutor          AuthorizationContextMethodExecutor      { get; private set; }
        internal AuthorizationContextEventsSubscriber            AuthorizationContextEventsSubscriber    { get; private set; }
        internal DocumentOpenDialogMethodsExecutor               DocumentOpenDialogMethodsExecutor       { get; private set; }
        internal DocumentOpenDialogEventsSubscriber              DocumentOpenDialogEventsSubscriber      { get; private set; }
        internal DocumentSaveDialogMethodsExecutor               DocumentSaveDialogMethodsExecutor       { get; private set; }
        internal ExtensibilityService6MethodsExecutor            ExtensibilityService6MethodsExecutor    { get; private set; }
        internal ExtensibilityService6EventsSubscriber           ExtensibilityService6EventsSubscriber   { get; private set; }
        internal EchoingDataServiceMethodsExecutor               EchoingDataServiceMethodsExecutor       { get; private set; }
        internal SaveAttachmentDialogEventsSubscriber            SaveAttachmentDialogEventsSubscriber    { get; private set; }
        internal SaveAttachmentDialogMethodsExecutor             SaveAttachmentDialogMethodsExecutor     { get; private set; }
        internal OfflineModeEventSubscriber                      OfflineModeEventSubscriber              { get; private set; }
        internal OfflineModeMethodExecutor                       OfflineModeMethodExecutor               { get; private set; }
        internal ContainerSelectionDialogMethodsExecutor         ContainerSelectionDialogMethodsExecutor { get; private set; }

        /// <summary>
        /// Each of these is assigned by the setter lambda that goes with its ProgID. They are read
        /// only when the wrappers are built.
        /// </summary>
        private dynamic                                             AuthorizationContextComObject;
        private dynamic                                             DocumentOpenDialogComObject;
        private dynamic                                             DocumentSaveDialogComObject;
        private dynamic                                             ExtensibilityService6ComObject;
        private dynamic                                             EchoingDataServiceComObject;
        private dynamic                                             SaveAttachmentDialogComObject;
        private dynamic                                             ConnectionModeChangedComObject;
        private dynamic                                             ContainerSelectionDialogComObject;

        /// <summary>
        /// Set only as the last step of Initialize. If any COM creation throws, a later call runs
        /// the whole setup again with a fresh list and dictionary.
        /// </summary>
        private bool                                                m_WasInitialized;

        /// <summary>
        /// Maps each ProgID to a callback that stores the created object in its field and returns
        /// it; the returned value is not used.
        /// </summary>
        private Dictionary<string, Func<object, object>>            m_Entities;
        /// <summary>
        /// Holds every object created through CreateComInstanceForProgId, including the
        /// authorization context, so each created instance stays referenced by this class.
        /// </summary>
        private List<object>                                        m_NonVisualComObjects;

        public static NetDocsComWrapper   Instance => s_Instance;

        public void Initialize()
        {
            // A second call after a successful run, or any call when the component is absent, does
            // nothing.
            if (!NetDocumentsHelper.IsNetDocInstalled || m_WasInitialized)
            {
                return;
            }

            m_NonVisualComObjects = new List<object>();

            // The first two entries return the object without storing it in a field, so those
            // instances are kept only in m_NonVisualComObjects.
            m_Entities = new Dictionary<string, Func<object, object>>
            {
                { "ndOffice.ExtensibilityService",        x => x },
                { "NetDocuments.ExtensibilityInformation",x => x },
                { "NetDocuments.DocumentOpenDialog",      x => DocumentOpenDialogComObject      = x },
                { "NetDocuments.DocumentSaveDialog",      x => DocumentSaveDialogComObject      = x },
                { "NetDocuments.ExtensibilityService6",   x => ExtensibilityService6ComObject   = x },
                { "ndOffice.EchoingDataService",          x => EchoingDataServiceComObject      = x },
                { "NetDocuments.SaveAttachmentDialog",    x => SaveAttachmentDialogComObject    = x },
                {"NetDocuments.ConexionModeChanged",      x => ConnectionModeChangedComObject   = x },
                {"NetDocuments.ContainersDialog2",        x => ContainerSelectionDialogComObject= x },
            };

            // A ProgID that cannot be created raises InvalidOperationException. This stops
            // Initialize before any wrapper is built, and m_WasInitialized stays false.
            foreach (KeyValuePair<string, Func<object, object>> pair in m_Entities)
            {
                CreateComInstanceForProgId(pair.Key, pair.Value);
            }

            // `AuthorizationContextEventsSubscriber` should come before everything
            CreateAuthorizationContext();

            // The dialog field is filled by the loop above. The wrappers must be built after the
            // loop, or they would get a null object.
            DocumentOpenDialogMethodsExecutor   = new DocumentOpenDialogMethodsExecutor(DocumentOpenDialogComObject);
            DocumentOpenDialogEventsSubscriber  = new DocumentOpenDialogEventsSubscriber(DocumentOpenDialogComObject);
            // Area data from the subscriber only goes to the debug log; nothing else handles it
            // here.
            DocumentOpenDialogEventsSubscriber.EventAreaDataChanged += InvokeCallbacksWithDebug;

            DocumentSaveDialogMethodsExecutor   = new DocumentSaveDialogMethodsExecutor(DocumentSaveDialogComObject);

            SaveAttachmentDialogMethodsExecutor = new SaveAttachmentDialogMethodsExecutor(SaveAttachmentDialogComObject);

            ExtensibilityService6MethodsExecutor    = new ExtensibilityService6MethodsExecutor(ExtensibilityService6ComObject);
            ExtensibilityService6EventsSubscriber   = new ExtensibilityService6EventsSubscriber(ExtensibilityService6ComObject);
            ExtensibilityService6EventsSubscriber.EventAreaDataChanged += InvokeCallbacksWithDebug;

            // The same connection-mode object backs both the event subscriber and the method
            // executor below.
            OfflineModeEventSubscriber = new OfflineModeEventSubscriber(ConnectionModeChangedComObject);
            OfflineModeEventSubscriber.EventAreaDataChanged += InvokeCallbacksWithDebug;

            OfflineModeMethodExecutor = new OfflineModeMethodExecutor(ConnectionModeChangedComObject);

            EchoingDataServiceMethodsExecutor = new EchoingDataServiceMethodsExecutor(EchoingDataServiceComObject);

            ContainerSelectionDialogMethodsExecutor = new ContainerSelectionDialogMethodsExecutor(ContainerSelectionDialogComObject);

            m_WasInitialized = true;
        }

        /// <summary>
        /// Hands the subscriber's current authorization context to five executors. The echoing-data
        /// and offline-mode executors are not given it.
        /// </summary>
        private void OnLoggedInOrOutHandler()
        {
            if (m_Entities.Values.All(x => x != null))
            {
                DocumentOpenDialogMethodsExecutor  .SendSetAuthorizationContext(AuthorizationContextEventsSubscriber.AuthorizationContext);
                DocumentSaveDialogMethodsExecutor  .SendSetAuthorizationContext(AuthorizationContextEventsSubscriber.AuthorizationContext);
                ExtensibilityService6MethodsExecutor.SendSetAuthorizationContext(AuthorizationContextEventsSubscriber.AuthorizationContext);
                SaveAttachmentDialogMethodsExecutor.SendSetAuthorizationContext(AuthorizationContextEventsSubscriber.AuthorizationContext);
                ContainerSelectionDialogMethodsExecutor.SendSetAuthorizationContext(AuthorizationContextEventsSubscriber.AuthorizationContext);
            }
        }

        /// <summary>
        /// Subscribes OnLoggedInOrOutHandler to ObjectStateChange. From then on, each state change
        /// of the authorization object re-sends the context to the dialog executors.
        /// </summary>
        private void CreateAuthorizationContext()
        {
            CreateComInstanceForProgId("NetDocuments.AuthorizationContext", x => AuthorizationContextComObject = x);

            AuthorizationContextMethodExecutor       = new AuthorizationContextMethodExecutor(AuthorizationContextComObject);
            AuthorizationContextEventsSubscriber     = new AuthorizationContextEventsSubscriber(AuthorizationContextComObject);
            AuthorizationContextEventsSubscriber.EventAreaDataChanged += InvokeCallbacksWithDebug;
            AuthorizationContextEventsSubscriber.ObjectStateChange    += OnLoggedInOrOutHandler;
        }

        /// <summary>
        /// The object is added to the list only after the callback has stored it. A null result
        /// from TypeHelper throws before either step happens.
        /// </summary>
        private void CreateComInstanceForProgId(string progId, Func<object, object> func)
        {
            object comObject = TypeHelper.GetInstance(progId) ?? throw new InvalidOperationException($"Failed to create COM object for ProgID '{progId}'.");
            func(comObject);

            m_NonVisualComObjects.Add(comObject);
        }

        /// <summary>
        /// Only logs the data. The first line is the current local time in invariant-culture
        /// format, and the second is the raw area data string.
        /// </summary>
        private void InvokeCallbacksWithDebug(string areaData)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(areaData);
            s_Logger.Debug(sb.ToString());
        }

        /// <summary>
        /// Needs a successful Initialize first, because AuthorizationContextMethodExecutor is null
        /// before that. The first and last arguments are fixed, and only the client credentials and
        /// window handle come from the caller.
        /// </summary>
        public void SendLoginRequest(string clientId,
            string clientSecret,
            int parentWindowHandle)
        {
            AuthorizationContextMethodExecutor.SendLoginRequest("Lornetec", clientId, clientSecret, parentWindowHandle, false);
            // Pushes the context to the dialog executors right after the request call returns,
            // without waiting for ObjectStateChange. The handler may therefore run twice for one
            // login.
            OnLoggedInOrOutHandler();
        }
    }
}
