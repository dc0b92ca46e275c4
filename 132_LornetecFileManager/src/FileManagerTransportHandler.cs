/*
 * Connects an HTML file manager, reached through a webframe transport, to a file provider and to
 * callbacks set by the host. The constructor registers a handler for each message name, so the
 * handlers are live as soon as the object exists. Commands get no reply: they only log or raise a
 * host callback. Queries carry an id, and each handler answers it once through ResolveQuery or
 * RejectQuery, in some cases after awaiting the provider. Item locators are read through
 * ExtractLocator. SharePoint selections, saves and SharePoint folder picks reach the host through
 * OnDone, and any callback field left null is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.WebFrame.Abstractions;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.FileManager
{
    /// <summary>
    /// SDK-side counterpart to the WebFrame file manager. Registers webframe message handlers that
    /// the HTML file manager sends to the host and implements the actions the host expects the SDK
    /// to fulfil.
    /// </summary>
    public class FileManagerTransportHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FileManagerTransportHandler));

        /// <summary>
        /// Both dependencies are set once in the constructor and never replaced. Every query
        /// handler goes through _transport to answer, and item operations are delegated to
        /// _fileProvider.
        /// </summary>
        private readonly IWebFrameTransport            _transport;
        private readonly IFileManagerFileProvider      _fileProvider;

        // SDK-side events the host is free to react to.
        public Action<string, ELogLevel>                    OnLogEvent;
        /// <summary>
        /// The host assigns these callback fields directly. Each is invoked with ?.Invoke, so any
        /// of them may be left null and the related message is then only logged or acknowledged.
        /// </summary>
        public Action                                       OnClose;
        public Action<IReadOnlyCollection<IInputFile>>      OnDone;
        public Action<string>                               OnApplicationException;

        /// <summary>
        /// Handlers are registered before the constructor returns, so a message dispatched at once
        /// can arrive before the host has assigned the callback fields. Those calls are then
        /// skipped by the null checks.
        /// </summary>
        public FileManagerTransportHandler(IWebFrameTransport transport, IFileManagerFileProvider fileProvider)
        {
            _transport    = transport;
            _fileProvider = fileProvider;
            RegisterHandlers();
        }

        private void RegisterHandlers()
        {
            // Fire-and-forget commands the HTML might send while the plugin is running
            _transport.OnCommand("log.event",            OnCmdLogEvent);
            // The close command ignores its payload entirely. Only the message name matters.
            _transport.OnCommand("fileManager.close",    OnCmdClose);
            _transport.OnCommand("app.exception",        OnCmdAppException);

            // Request/response queries the HTML uses to drive the UI
            _transport.OnQuery("provider.getConfig",     OnQueryGetConfig);
            _transport.OnQuery("item.getDetails",        OnQueryGetDetails);
            _transport.OnQuery("item.getParent",         OnQueryGetParent);
            _transport.OnQuery("item.delete",            OnQueryDelete);
            _transport.OnQuery("item.createFolder",      OnQueryCreateFolder);
            _transport.OnQuery("item.move",              OnQueryMove);
            _transport.OnQuery("item.rename",            OnQueryRename);
            _transport.OnQuery("item.copy",              OnQueryCopy);
            _transport.OnQuery("folder.setLast",         OnQuerySetLastFolder);
            _transport.OnQuery("selection.select",       OnQuerySelect);
            _transport.OnQuery("file.save",              OnQuerySave);
            _transport.OnQuery("folder.pick",            OnQueryFolderPick);
            _transport.OnQuery("bookmarks.get",          OnQueryGetBookmarks);
            _transport.OnQuery("bookmarks.add",          OnQueryAddBookmark);
            _transport.OnQuery("bookmarks.remove",       OnQueryRemoveBookmark);
            _transport.OnQuery("recent.get",             OnQueryGetRecent);
        }

        // --- Commands -----------------------------------------------------

        private void OnCmdLogEvent(JToken payload)
        {
            // A null payload, or one that deserialises to null, drops the event silently without
            // logging anything.
            var data = payload?.ToObject<LogEventPayload>();
            if (data == null)
            {
                return;
            }

            var level = ParseLogLevel(data.Level);
            OnLogEvent?.Invoke(data.Message, level);
        }

        private static ELogLevel ParseLogLevel(string level)
        {
            // Parsing ignores case, so "log" and "LOG" both give ELogLevel.Log. A null or
            // unrecognised level string also falls back to Log instead of failing.
            return Enum.TryParse<ELogLevel>(level, true, out var parsed) ? parsed : ELogLevel.Log;
        }

        private void OnCmdClose(JToken payload)
        {
            Log.Info("FileManager close requested");
            // The payload is not read here. Closing is left entirely to whatever the host attached
            // to OnClose.
            OnClose?.Invoke();
        }

        private void OnCmdAppException(JToken payload)
        {
            // A missing message becomes "Unknown error". A non-string message token is turned into
            // its JSON text by ToString.
            var message = payload?["message"]?.ToString() ?? "Unknown error";
            Log.Error($"FileManager app exception: {message}");
            OnApplicationException?.Invoke(message);
        }

        // --- Queries ------------------------------------------------------

        private void OnQueryGetConfig(string queryId, JToken payload)
        {
            try
            {
                Log.Info("GetConfig query received");

                // The config ignores the payload. It always reports provider id "local" with
                // default capabilities and an empty disk list.
                var capabilities = new FileProviderCapabilities();
                var disk = new List<string>();
                var provider = new FileProviderConfig("local", capabilities, disk);

                // The config is wrapped in SuccessResult here, whereas the item queries below pass
                // the provider's result to ResolveQuery unwrapped.
                _transport.ResolveQuery(queryId, new SuccessResult(provider));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        /// <summary>
        /// This is async void, so the transport gets no task to observe. The try/catch is what
        /// turns a provider exception thrown after the await into a rejection; otherwise it would
        /// escape the method.
        /// </summary>
        private async void OnQueryGetDetails(string queryId, JToken payload)
        {
            try
            {
                var location = ExtractLocator(payload, "item");
                if (location == null)
                {
                    _transport.RejectQuery(queryId, "Invalid item locator");
                    return;
                }

                // The query stays unanswered until the provider finishes. The details object is
                // then forwarded as returned.
                var details = await _fileProvider.GetItemDetails(location);
                _transport.ResolveQuery(queryId, details);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private async void OnQueryGetParent(string queryId, JToken payload)
        {
            try
            {
                var location = ExtractLocator(payload, "item");
                if (location == null)
                {
                    _transport.RejectQuery(queryId, "Invalid item locator");
                    return;
                }

                // The parent locator from the provider is forwarded as is, without any wrapping.
                var parent = await _fileProvider.GetParentLocator(location);
                _transport.ResolveQuery(queryId, parent);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private async void OnQueryDelete(string queryId, JToken payload)
        {
            try
            {
                Log.Info("Delete query received");

                var location = ExtractLocator(payload, "item");
                if (location == null)
                {
                    _transport.RejectQuery(queryId, "Invalid item locator");
                    return;
                }

                // DeleteItem's result is forwarded directly as the query response.
                var details = await _fileProvider.DeleteItem(location);
                _transport.ResolveQuery(queryId, details);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private async void OnQueryCreateFolder(string queryId, JToken payload)
        {
            try
            {
                Log.Info("CreateFolder query received");

                var destination = ExtractLocator(payload, "destination");
                var name        = payload?["name"]?.ToString();

                // An empty name is rejected the same way as a missing one, before the provider is
                // called.
                if (destination == null || string.IsNullOrEmpty(name))
                {
                    _transport.RejectQuery(queryId, "Invalid destination or name");
                    return;
                }

                var response = await _fileProvider.CreateFolderItem(destination, name);
                _transport.ResolveQuery(queryId, response);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private void OnQueryMove(string queryId, JToken payload)
        {
            try
            {
                // Move is not supported, so the query is rejected
                Log.Info("Move query received - not implemented");
                // Move always rejects, whatever the payload. The catch only matters if RejectQuery
                // itself throws.
                _transport.RejectQuery(queryId, "Move operation not supported");
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private async void OnQueryRename(string queryId, JToken payload)
        {
            try
            {
                Log.Info("Rename query received");

                var item = ExtractLocator(payload, "item");
                var name = payload?["name"]?.ToString();

                // Both the item and a non-empty name are required. For example,
                // {"item":{...},"name":""} is rejected without calling RenameItem.
                if (item == null || string.IsNullOrEmpty(name))
                {
                    _transport.RejectQuery(queryId, "Invalid item or name");
                    return;
                }

                var response = await _fileProvider.RenameItem(item, name);
                _transport.ResolveQuery(queryId, response);
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private void OnQueryCopy(string queryId, JToken payload)
        {
            try
            {
                // Copy is not supported, so the query is rejected
                Log.Info("Copy query received - not implemented");
                // Copy always rejects, like Move, without reading the payload.
                _transport.RejectQuery(queryId, "Copy operation not supported");
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private void OnQuerySetLastFolder(string queryId, JToken payload)
        {
            try
            {
                Log.Info("SetLastFolder query received");

                var folder = ExtractLocator(payload, "folder");
                if (folder == null)
                {
                    _transport.RejectQuery(queryId, "Invalid folder locator");
                    return;
                }

                // SetLastLocation is called without await. The empty SuccessResult is sent as soon
                // as the call returns.
                _fileProvider.SetLastLocation(folder);
                _transport.ResolveQuery(queryId, new SuccessResult(null));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private void OnQuerySelect(string queryId, JToken payload)
        {
            try
            {
                Log.Info("Select query received");

                // A missing providerId becomes an empty string, so the "sharepoint" comparison
                // below is simply false rather than needing a null check.
                var providerId      = payload?["providerId"]?.ToString() ?? "";
                var selectionData   = payload?["selection"];

                if (selectionData == null)
                {
                    _transport.RejectQuery(queryId, "Invalid selection");
                    return;
                }

                // The selection is parsed for every provider, not only SharePoint. Any exception
                // from parsing is answered in the catch.
                var locators = ItemLocator.FromListObject(selectionData);

                // Only SharePoint selection resolves through the dms pipeline
                if (providerId == "sharepoint")
                {
                    // Select is lazy, and ToList forces every mapping here. A mapping exception
                    // therefore reaches the catch before the query resolves. An empty selection
                    // gives OnDone an empty list.
                    var inputFiles = locators.Select(MapLocatorToInputFile).ToList();
                    OnDone?.Invoke(inputFiles);
                }

                // This runs after OnDone returns, so the host's handler finishes before the HTML
                // gets its answer. Non-SharePoint selections are acknowledged without reaching the
                // host.
                _transport.ResolveQuery(queryId, new SuccessResult(null));
            }
            catch (Exception ex)
            {
                // Failures here are answered through ResolveQuery with a FailureResult carrying
                // 500, not through RejectQuery as in the item queries above.
                _transport.ResolveQuery(queryId, new FailureResult(500, ex.Message));
            }
        }

        /// <summary>
        /// Handles <c>file.save</c>: validates the destination, local file path and name, lets the
        /// provider save the file for SharePoint, then resolves the query and signals the host with a
        /// <see cref="SaveCompletedMarker"/>.
        /// </summary>
        private async void OnQuerySave(string queryId, JToken payload)
        {
            try
            {
                Log.Info("Save query received");

                // As in OnQuerySelect, a missing providerId becomes "" and only an exact
                // "sharepoint" triggers the provider save.
                var providerId        = payload?["providerId"]?.ToString() ?? "";
                var destination       = ExtractLocator(payload, "destination");
                var saveFileLocalPath = payload?["saveFileLocalPath"]?.ToString();
                var saveFileName      = payload?["name"]?.ToString();

                // All three values are required for every provider, even one whose save below is
                // skipped.
                if (destination == null || string.IsNullOrEmpty(saveFileLocalPath) || string.IsNullOrEmpty(saveFileName))
                {
                    _transport.RejectQuery(queryId, "Invalid save parameters");
                    return;
                }

                // SaveFile is synchronous, so run it on a worker thread and resume on the
                // captured context once it completes.
                if (providerId == "sharepoint")
                {
                    await Task.Run(() => _fileProvider.SaveFile(destination, saveFileLocalPath, saveFileName))
                        .ConfigureAwait(true);
                }

                // For any provider other than SharePoint nothing is saved here, yet the query
                // still resolves and OnDone still receives the marker.
                _transport.ResolveQuery(queryId, new SuccessResult(null));
                // The query is resolved first, then the host receives a one-element list holding
                // the shared SaveCompletedMarker instance rather than a real input file.
                OnDone?.Invoke(new List<IInputFile> { SaveCompletedMarker.Instance });
            }
            catch (Exception ex)
            {
                // If SaveFile throws, the awaited task rethrows here. Neither ResolveQuery with
                // success nor OnDone has run, so the host gets no completion marker.
                _transport.ResolveQuery(queryId, new FailureResult(500, ex.Message));
            }
        }

        private void OnQueryFolderPick(string queryId, JToken payload)
        {
            try
            {
                Log.Info("FolderPick query received");

                // The providerId is read before validation, but it only decides whether the host
                // is notified.
                var providerId = payload?["providerId"]?.ToString() ?? "";
                var folder = ExtractLocator(payload, "folder");
                if (folder == null)
                {
                    _transport.RejectQuery(queryId, "Invalid folder locator");
                    return;
                }

                // Acknowledge the query before notifying the host.
                _transport.ResolveQuery(queryId, new SuccessResult(null));

                // Only SharePoint picks resolve through the dms pipeline
                if (providerId == "sharepoint")
                {
                    // A single FolderPickedMarker wrapping the picked locator is sent to the host
                    // through OnDone.
                    OnDone?.Invoke(new List<IInputFile> { new FolderPickedMarker(folder) });
                }
            }
            catch (Exception ex)
            {
                _transport.ResolveQuery(queryId, new FailureResult(500, ex.Message));
            }
        }

        private void OnQueryGetBookmarks(string queryId, JToken payload)
        {
            try
            {
                Log.Info("GetBookmarks query received - not implemented");
                // Bookmarks always come back as an empty list, and the payload is ignored.
                _transport.ResolveQuery(queryId, new SuccessResult(new List<ItemLocator>()));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private void OnQueryAddBookmark(string queryId, JToken payload)
        {
            try
            {
                Log.Info("AddBookmark query received - not implemented");
                // This acknowledges success without storing anything, so a later bookmarks.get
                // still returns an empty list.
                _transport.ResolveQuery(queryId, new SuccessResult(null));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private void OnQueryRemoveBookmark(string queryId, JToken payload)
        {
            try
            {
                Log.Info("RemoveBookmark query received - not implemented");
                // Removal is acknowledged with an empty SuccessResult and changes nothing.
                _transport.ResolveQuery(queryId, new SuccessResult(null));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        private void OnQueryGetRecent(string queryId, JToken payload)
        {
            try
            {
                Log.Info("GetRecent query received - not implemented");
                // Recent items are always an empty list, like bookmarks.
                _transport.ResolveQuery(queryId, new SuccessResult(new List<ItemLocator>()));
            }
            catch (Exception ex)
            {
                _transport.RejectQuery(queryId, ex.Message);
            }
        }

        // --- Helpers ---

        /// <summary>
        /// Reads a locator entry of the payload as an <see cref="ItemLocator"/>.
        /// Returns null if the property is missing.
        /// </summary>
        private static ItemLocator ExtractLocator(JToken payload, string propertyName)
        {
            // A property present with a JSON null value is a JValue, not C# null. It is passed on
            // to FromObject instead of producing null here.
            var data = payload?[propertyName];
            return data == null ? null : ItemLocator.FromObject(data);
        }

        /// <summary>
        /// Maps a provider-specific locator to the dms IInputFile the conversion pipeline consumes.
        /// </summary>
        private IInputFile MapLocatorToInputFile(ItemLocator location)
        {
            // This delegates to the provider. OnQuerySelect calls it once per selected locator to
            // build the list given to OnDone.
            return _fileProvider.MapLocatorToInputFile(location);
        }
    }
}
