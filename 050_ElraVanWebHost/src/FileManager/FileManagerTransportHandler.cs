/*
 * Connects a file-manager front end, reached through a TransportHost, to an
 * IFileManagerFileProvider and to the host application. Incoming messages are either commands,
 * which carry only a payload and get no reply, or queries, which carry an id that must be answered
 * with ResolveQuery or RejectQuery. Query handlers read locators and strings from the JSON
 * payload, reject malformed input before calling the provider, and send back the provider's result
 * or the exception message. Outcomes the host cares about, such as logging, closing, app errors
 * and finished selections or saves, leave through the public callback fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.WebFrame.Transport;
using Newtonsoft.Json.Linq;
using log4net;

namespace ElraVan.WebHost.FileManager
{
    public class FileManagerTransportHandler
    {
        /// <summary>
        /// Shared by every instance, so log lines from several handlers carry the same logger name.
        /// </summary>
        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof (FileManagerTransportHandler));
        private readonly TransportHost _transport;
        private readonly IFileManagerFileProvider _fileProvider;
        
        /// <summary>
        /// The callbacks are plain fields, each invoked with a null check, so a message that
        /// arrives while no callback is assigned is handled without reaching the host.
        /// </summary>
        public System.Action<string, ELogLevel> OnLogEvent;
        public System.Action OnClose;
        /// <summary>
        /// Receives the files the user picked, or a single SaveCompletedMarker after a save, so a
        /// subscriber must tell these two cases apart by content.
        /// </summary>
        public System.Action<IReadOnlyCollection<Lornetec.Dms.InputFile.IInputFile>> OnDone;
        public System.Action<string> OnApplicationException;
        
        /// <summary>
        /// Handlers are registered before the constructor returns, so the callback fields can only
        /// be assigned after messages may already be arriving.
        /// </summary>
        public FileManagerTransportHandler(TransportHost transport, IFileManagerFileProvider fileProvider)
        {
            _transport = transport;
            _fileProvider = fileProvider;
            
            RegisterCommands();
        }
        
        /// <summary>
        /// Commands are one-way notifications with only a payload, while query handlers also get
        /// the query id as their first argument and must resolve or reject it, or the caller gets
        /// no answer.
        /// </summary>
        private void RegisterCommands()
        {
            _transport.OnCommand("log.event", OnHandleLogEvent);
            _transport.OnCommand("fileManager.close", OnHandleClose);
            _transport.OnCommand("app.exception", OnHandleApplicationException);
            
            _transport.OnQuery("provider.getConfig", OnHandleGetConfig);
            _transport.OnQuery("item.getDetails", OnHandleGetItemDetails);
            _transport.OnQuery("item.getParent", OnHandleGetParent);
            _transport.OnQuery("item.delete", OnHandleDelete);
            _transport.OnQuery("item.createFolder", OnHandleCreateFolder);
            _transport.OnQuery("item.move", OnHandleMove);
            _transport.OnQuery("item.rename", OnHandleRename);
            _transport.OnQuery("item.copy", OnHandleCopy);
            _transport.OnQuery("folder.setLast", OnHandleSetLastFolder);
            _transport.OnQuery("selection.select", OnHandleSelectionSelect);
            _transport.OnQuery("file.save", OnHandleSave);
            _transport.OnQuery("bookmarks.get", OnHandleGetBookmarks);
            _transport.OnQuery("bookmarks.add", OnHandleAddBookmark);
            _transport.OnQuery("bookmarks.remove", OnHandleRemoveBookmark);
            _transport.OnQuery("recent.get", OnHandleGetRecent);
        }
        
        /// <summary>
        /// A payload that is null or converts to null is ignored without raising OnLogEvent.
        /// </summary>
        private void OnHandleLogEvent(JToken payload)
        {
            var logPayload = payload?.ToObject<ElraVan.WebHost.Transport.LogEventPayload>();
            if (logPayload != null)
            {
                // The level text is parsed leniently, so an unknown level still produces an event
                // instead of dropping the message.
                ELogLevel logLevel = ParseLogLevel(logPayload.Level);
                OnLogEvent?.Invoke(logPayload.Message, logLevel);
            }
        }
        
        private void OnHandleClose(JToken payload)
        {
            Log.Info("FileManager close requested");
            OnClose?.Invoke();
        }
        
        private void OnHandleApplicationException(JToken payload)
        {
            // A missing payload or missing message property falls back to "Unknown error", so
            // OnApplicationException always gets a non-null string.
            var message = payload?["message"]?.ToString() ?? "Unknown error";
            Log.Error($"FileManager app exception: {message}");
            OnApplicationException?.Invoke(message);
        }
        
        /// <summary>
        /// The payload is ignored; the answer is always a "local" config with default capabilities
        /// and an empty roots list.
        /// </summary>
        private void OnHandleGetConfig(string e, JToken payload)
        {
            try
            {
                Log.Info("GetConfig query received");
                var capabilities = new FileProviderCapabilities();
                var roots = new List<string>();
                
                var config = new FileProviderConfig("local", capabilities, roots);
                
                _transport.ResolveQuery(e, new SuccessResult(config));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        /// <summary>
        /// The item locator is read from the "item" property; if it is missing the query is
        /// rejected before the provider is called.
        /// </summary>
        private async void OnHandleGetItemDetails(string e, JToken payload)
        {
            try
            {
                var locator = ParseLocator(payload, "item");
                if (locator == null)
                {
                    _transport.RejectQuery(e, "Invalid item locator");
                    return;
                }
                
                // The provider's result is passed back as it is, so its shape decides what the
                // front end sees; a thrown exception becomes a rejection carrying only its
                // message.
                var result = await _fileProvider.GetItemDetails(locator);
                _transport.ResolveQuery(e, result);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private async void OnHandleGetParent(string e, JToken payload)
        {
            try
            {
                var locator = ParseLocator(payload, "item");
                if (locator == null)
                {
                    _transport.RejectQuery(e, "Invalid item locator");
                    return;
                }
                
                var result = await _fileProvider.GetParentLocator(locator);
                _transport.ResolveQuery(e, result);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private async void OnHandleDelete(string e, JToken payload)
        {
            try
            {
                Log.Info("Delete query received");
                var locator = ParseLocator(payload, "item");
                if (locator == null)
                {
                    _transport.RejectQuery(e, "Invalid item locator");
                    return;
                }
                
                var result = await _fileProvider.DeleteItem(locator);
                _transport.ResolveQuery(e, result);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private async void OnHandleCreateFolder(string e, JToken payload)
        {
            try
            {
                Log.Info("CreateFolder query received");
                // Both the destination locator and a non-empty name are required; a null name and
                // "" are both rejected with the same message.
                var destination = ParseLocator(payload, "destination");
                var name = payload?["name"]?.ToString();
                
                if (destination == null || string.IsNullOrEmpty(name))
                {
                    _transport.RejectQuery(e, "Invalid destination or name");
                    return;
                }
                
                var result = await _fileProvider.CreateFolderItem(destination, name);
                _transport.ResolveQuery(e, result);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private void OnHandleMove(string e, JToken payload)
        {
            try
            {
                Log.Info("Move query received - not implemented");
                _transport.RejectQuery(e, "Move operation not supported");
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private async void OnHandleRename(string e, JToken payload)
        {
            try
            {
                Log.Info("Rename query received");
                // A rename needs both an "item" locator and a non-empty "name"; an empty name is
                // rejected here rather than passed on to the provider.
                var locator = ParseLocator(payload, "item");
                var name = payload?["name"]?.ToString();
                
                if (locator == null || string.IsNullOrEmpty(name))
                {
                    _transport.RejectQuery(e, "Invalid item or name");
                    return;
                }
                
                var result = await _fileProvider.RenameItem(locator, name);
                _transport.ResolveQuery(e, result);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private void OnHandleCopy(string e, JToken payload)
        {
            try
            {
                Log.Info("Copy query received - not implemented");
                _transport.RejectQuery(e, "Copy operation not supported");
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private void OnHandleSetLastFolder(string e, JToken payload)
        {
            try
            {
                Log.Info("SetLastFolder query received");
                // The locator comes from the "folder" property, not "item", unlike the other item
                // queries.
                var locator = ParseLocator(payload, "folder");
                
                if (locator == null)
                {
                    _transport.RejectQuery(e, "Invalid folder locator");
                    return;
                }
                
                // SetLastLocation is called without awaiting, and the query resolves with an empty
                // success right after the call returns.
                _fileProvider.SetLastLocation(locator);
                _transport.ResolveQuery(e, new SuccessResult(null));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private void OnHandleSelectionSelect(string e, JToken payload)
        {
            try
            {
                Log.Info("Select query received");
                
                // A missing providerId becomes "", which matches no provider branch, so the
                // selection is accepted but not handed on.
                var providerId = payload?["providerId"]?.ToString() ?? "";
                var selection = payload?["selection"];
                
                if (selection == null)
                {
                    _transport.RejectQuery(e, "Invalid selection");
                    return;
                }
                
                // The whole "selection" token goes to ItemLocator.FromListObject; the null check
                // above only catches a missing property, not an empty list.
                var locators = ItemLocator.FromListObject(selection);
                
                // Only SharePoint selections are mapped into input files and sent to OnDone; for
                // any other provider the query still resolves as a success without notifying the
                // host.
                if (providerId == "sharepoint")
                {
                    var inputFiles = locators
                        .Select(MapLocatorToInputFile)
                        .ToList();
                    
                    OnDone?.Invoke(inputFiles);
                }
                
                _transport.ResolveQuery(e, new SuccessResult(null));
            }
            catch (Exception ex)
            {
                // Unlike most handlers, a failure here resolves the query with a FailureResult of
                // code 500 instead of rejecting it, so the front end receives the error as a
                // normal result.
                _transport.ResolveQuery(e, new FailureResult(500, ex.Message));
            }
        }
        
        private async void OnHandleSave(string e, JToken payload)
        {
            try
            {
                Log.Info("Save query received");
                
                // All three values are required: destination locator, local source path and file
                // name; a missing or empty one rejects the query before any file work.
                var providerId = payload?["providerId"]?.ToString() ?? "";
                var destination = ParseLocator(payload, "destination");
                var sourceFilePath = payload?["saveFileLocalPath"]?.ToString();
                var fileName = payload?["name"]?.ToString();
                
                if (destination == null || string.IsNullOrEmpty(sourceFilePath) || string.IsNullOrEmpty(fileName))
                {
                    _transport.RejectQuery(e, "Invalid save parameters");
                    return;
                }
                
                if (providerId == "sharepoint")
                {
                    // Task.Run keeps the provider's save off the calling thread, and
                    // ConfigureAwait(true) resumes on the captured context, so ResolveQuery and
                    // OnDone run back there.
                    await Task.Run(() => _fileProvider.SaveFile(destination, sourceFilePath, fileName)).ConfigureAwait(true);
                }
                
                // For a providerId other than "sharepoint", no file is written, yet the query
                // still resolves and OnDone still fires.
                _transport.ResolveQuery(e, new SuccessResult(null));
                
                // The query is answered before OnDone is raised, so a host that closes the window
                // in OnDone does not leave the save query unanswered.
                var files = new List<Lornetec.Dms.InputFile.IInputFile>{SaveCompletedMarker.Instance};
                OnDone?.Invoke(files);
            }
            catch (Exception ex)
            {
                // As with selection, errors reach the caller as a resolved FailureResult with code
                // 500; an exception thrown from OnDone also lands here after the query was already
                // resolved.
                _transport.ResolveQuery(e, new FailureResult(500, ex.Message));
            }
        }
        
        private void OnHandleGetBookmarks(string e, JToken payload)
        {
            try
            {
                Log.Info("GetBookmarks query received - not implemented");
                _transport.ResolveQuery(e, new SuccessResult(new List<ItemLocator>()));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private void OnHandleAddBookmark(string e, JToken payload)
        {
            try
            {
                Log.Info("AddBookmark query received - not implemented");
                _transport.ResolveQuery(e, new SuccessResult(null));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private void OnHandleRemoveBookmark(string e, JToken payload)
        {
            try
            {
                Log.Info("RemoveBookmark query received - not implemented");
                _transport.ResolveQuery(e, new SuccessResult(null));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        private void OnHandleGetRecent(string e, JToken payload)
        {
            try
            {
                Log.Info("GetRecent query received - not implemented");
                _transport.ResolveQuery(e, new SuccessResult(new List<ItemLocator>()));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(e, ex.Message);
            }
        }
        
        /// <summary>
        /// Returns null when the payload itself is null or lacks the named property, so callers
        /// need only one null check; otherwise parsing is left to ItemLocator.FromObject.
        /// </summary>
        private static ItemLocator ParseLocator(JToken e, string propertyName)
        {
            var locatorToken = e?[propertyName];
            if (locatorToken == null) return null;
            
            return ItemLocator.FromObject(locatorToken);
        }
        
        /// <summary>
        /// Parsing ignores case, so "WARN" and "warn" give the same result if either matches a
        /// member name; null, empty or unknown text falls back to ELogLevel.Log.
        /// </summary>
        private static ELogLevel ParseLogLevel(string e)
        {
            return Enum.TryParse<ELogLevel>(e, true, out var level) ? level : ELogLevel.Log;
        }
        
        /// <summary>
        /// Used as a method group in the selection handler; each locator is turned into an input
        /// file by the provider, so the mapping rules are the provider's.
        /// </summary>
        private Lornetec.Dms.InputFile.IInputFile MapLocatorToInputFile(ItemLocator e)
        {
            return _fileProvider.MapLocatorToInputFile(e);
        }
    }
}
