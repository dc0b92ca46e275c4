/*
 * Receives the calls made by the embedded file manager and answers each through the callback
 * object it brings, using BundleUtils.ExecuteCallbackWithCorrectSerialization with a one-element
 * list holding a SuccessResult or a FailureResult(500, message). Item operations turn raw
 * arguments into ItemLocator values, hand them to the injected file provider and go through
 * AnswerAsync. Select, Save and SetLastFolder act on the provider only when providerId is
 * "sharepoint", yet report success for other ids too. The owner learns about log messages, closing
 * and finished selections by assigning OnLogEvent, OnClose and OnDone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.FileManager;
using log4net;

namespace Lornetec.FrontendBundle.FileManager
{
    /// <summary>
    /// Concrete implementation of callbacks FROM the web-embedded FileManager.
    /// </summary>
    public class BridgeFromFileManager : AbstractBridgeFrom, IBridgeFromFileManager
    {
        /// <summary>
        /// These are public delegate fields rather than events, and every one is invoked with
        /// ?.Invoke, so leaving one unassigned simply skips that notification.
        /// </summary>
        public Action<string, ELogLevel> OnLogEvent;
        public Action OnClose;
        /// <summary>
        /// Raised by SelectAsync with the input files mapped from a sharepoint selection, and by
        /// SaveAsync with an empty list after the success answer has been sent.
        /// </summary>
        public Action<IReadOnlyCollection<IInputFile>> OnDone;

        /// <summary>
        /// Every item, save and last-location operation is delegated to this provider; only the
        /// constructor assigns it.
        /// </summary>
        private IFileManagerFileProvider fileProvider;

        /// <summary>
        /// OnEmitReady is passed on to the base bridge, and the provider argument is stored as
        /// given.
        /// </summary>
        public BridgeFromFileManager(IFileManagerFileProvider sharePointFileManagerFileProvider, Action OnEmitReady = null) : base(OnEmitReady)
        {
            fileProvider = sharePointFileManagerFileProvider;
        }
        
        public void LogEvent(string message, ELogLevel level)
        {
            OnLogEvent?.Invoke(message, level);
        }
        
        // Misc event handlers
        public void Close()
        {
            Log.Info("Close called");
            OnClose?.Invoke();
        }

        /// <summary>
        /// Answers at once with a SuccessResult whose config has the id "local", freshly
        /// constructed capabilities and an empty search-type list, whatever providerId is passed.
        /// </summary>
        public void GetConfigAsync(object callback, string providerId)
        {
            Log.Info("GetConfigAsync called: " + providerId);

            var feats = new FileProviderCapabilities();
            var searchTypes = new List<string>();

            var config = new FileProviderConfig("local", feats, searchTypes);
            
            BundleUtils.ExecuteCallbackWithCorrectSerialization(
                callback, 
                new List<object> { 
                    new SuccessResult(config)
                } 
            );
        }
        
        /// <summary>
        /// Being async void, this hands the caller no task to observe, so the try/catch in
        /// AnswerAsync is what decides what the file manager receives.
        /// </summary>
        public async void GetItemDetailsAsync(object callback, string providerId, object item)
        {
            await AnswerAsync(callback, () =>
            {
                // Parsing the locator inside the lambda means a malformed item comes back as a 500
                // FailureResult instead of throwing out of the handler.
                var itemLocator = ItemLocator.FromObject(item);

                return fileProvider.GetItemDetails(itemLocator);
            });
        }
        
        public async void GetParentLocatorAsync(object callback, string providerId, object item)
        {
            await AnswerAsync(callback, () =>
            {
                var itemLocator = ItemLocator.FromObject(item);

                return fileProvider.GetParentLocator(itemLocator);
            });
        }

        public async void CreateFolderItemAsync(object callback, string providerId, object destination, object name)
        {
            Log.Info("CreateFolderItemAsync called: " + providerId);

            await AnswerAsync(callback, () =>
            {
                var destinationLocator = ItemLocator.FromObject(destination);

                // The cast throws InvalidCastException when name is not a string; because it runs
                // inside the lambda, that also becomes a 500 answer.
                return fileProvider.CreateFolderItem(destinationLocator, (string) name);
            });
        }

        public async void DeleteItemAsync(object callback, string providerId, object item)
        {
            Log.Info("DeleteItemAsync called: " + providerId);
            await AnswerAsync(callback, () =>
            {
                var itemLocator = ItemLocator.FromObject(item);

                return fileProvider.DeleteItem(itemLocator);
            });
        }
        
        public void MoveItemAsync(object callback, string providerId, object source, object destination)
        {
            Log.Info("MoveItemAsync called: " + providerId);
            ItemLocator.FromObject(source);
            ItemLocator.FromObject(destination);
        }
        
        public void CopyItemAsync(object callback, string providerId, object source, object destination)
        {
            Log.Info("CopyItemAsync called: " + providerId);
            ItemLocator.FromObject(source);
            ItemLocator.FromObject(destination);
        }

        public async void RenameItemAsync(object callback, string providerId, object item, object name)
        {
            Log.Info("RenameItemAsync called: " + providerId);
            await AnswerAsync(callback, () =>
            {
                var itemLocator = ItemLocator.FromObject(item);

                return fileProvider.RenameItem(itemLocator, (string) name);
            });
        }
        
        /// <summary>
        /// Answers the callback with the provider's result, or with a 500 failure when reading the
        /// arguments or the provider throws, so no exception escapes the async void handlers and
        /// the callback is always answered.
        /// </summary>
        private static async Task AnswerAsync(object callback, Func<Task<IFileManagerResult>> call)
        {
            IFileManagerResult result;
            try
            {
                result = await call();
            }
            catch (Exception e)
            {
                // Every kind of exception maps to status 500, and the exception's message is the
                // only detail passed back.
                result = new FailureResult(500, e.Message);
            }

            // The one-element list is the same shape that GetConfigAsync and the Select, Save and
            // SetLastFolder handlers send.
            BundleUtils.ExecuteCallbackWithCorrectSerialization(
                callback, 
                new List<object> { 
                    result
                } 
            );
        }
        
        public void GetBookmarkedItemsAsync(object callback, string providerId)
        {
            Log.Info("GetBookmarkedItemsAsync called: " + providerId);
        }
        
        public void AddBookmarkedItemAsync(object callback, string providerId, object item)
        {
            Log.Info("AddBookmarkedItemAsync called: " + providerId);
            ItemLocator.FromObject(item);
        }
        
        public void RemoveBookmarkedItemAsync(object callback, string providerId, object item)
        {
            Log.Info("RemoveBookmarkedItemAsync called: " + providerId);
            ItemLocator.FromObject(item);
        }
        
        public void GetRecentItemsAsync(object callback, string providerId)
        {
            Log.Info("GetBookmarkedItemsAsync called: " + providerId);
        }
        
        public void SearchItemsAsync(object callback, string providerId, object source, object query)
        {
            Log.Info("SearchItemsAsync called: " + providerId);
            ItemLocator.FromObject(source);
        }
        
        public void SelectAsync(object callback, string providerId, object selection)
        {
            Log.Info("Select called: " + providerId);

            try
            {
                // Cast throws InvalidCastException if any parsed element is not an IItemLocator;
                // that case reaches the catch below and is answered with a 500 failure.
                var locators = ItemLocator.FromListObject(selection).Cast<IItemLocator>().ToList();
                
                // For any other provider id nothing is mapped and OnDone is not raised, but the
                // callback below still reports success.
                if (providerId == "sharepoint") 
                {
                    // ToList maps every locator before OnDone fires, so a failure on any one of
                    // them means no files are handed on and the file manager gets a 500 answer.
                    var inputFiles =
                        locators.Select(fileProvider.MapLocatorToInputFile).ToList();
                    // Subscribers run before the callback is answered, so an exception thrown by
                    // one is reported to the file manager as a 500 failure.
                    OnDone?.Invoke(inputFiles);
                }
                
                BundleUtils.ExecuteCallbackWithCorrectSerialization(
                    callback,
                    new List<object>
                    {
                        new SuccessResult(null)
                    }
                );
            }
            catch (Exception e)
            {
                BundleUtils.ExecuteCallbackWithCorrectSerialization(
                    callback,
                    new List<object>
                    {
                        new FailureResult(500, e.Message)
                    }
                );
            }
        }
        
        public void SaveAsync(object callback, string providerId, object destination, object localPath, object name)
        {
            Log.Info("Select called: " + providerId);

            try
            {
                // The destination is parsed for every provider id, so a malformed destination gets
                // a 500 answer even when nothing would be saved.
                var itemLocator = ItemLocator.FromObject(destination);
                
                if (providerId == "sharepoint")
                {
                    // Both casts throw InvalidCastException for non-string arguments; the catch
                    // turns that into a 500 answer.
                    fileProvider.SaveFile(itemLocator, (string) localPath, (string) name);
                }

                BundleUtils.ExecuteCallbackWithCorrectSerialization(
                    callback,
                    new List<object>
                    {
                        new SuccessResult(null)
                    }
                );

                // A save hands no input files on, so subscribers get an empty list, and only after
                // success has been sent.
                OnDone?.Invoke(new List<IInputFile>());
            }
            catch (Exception e)
            {
                BundleUtils.ExecuteCallbackWithCorrectSerialization(
                    callback,
                    new List<object>
                    {
                        new FailureResult(500, e.Message)
                    }
                );
            }
        }
        
        public void SetLastFolderAsync(object callback, string providerId, object folder)
        {
            Log.Info("Set last folder called: " + providerId);

            try
            {
                var locator = ItemLocator.FromObject(folder);

                // The last location is stored only for sharepoint; other ids are acknowledged with
                // success and change nothing.
                if (providerId == "sharepoint")
                {
                    fileProvider.SetLastLocation(locator);
                }
                
                BundleUtils.ExecuteCallbackWithCorrectSerialization(
                    callback,
                    new List<object>
                    {
                        new SuccessResult(null)
                    }
                );
            }
            catch (Exception e)
            {
                BundleUtils.ExecuteCallbackWithCorrectSerialization(
                    callback,
                    new List<object>
                    {
                        new FailureResult(500, e.Message)
                    }
                );
            }
        }
        
        /// <summary>
        /// Completed requests are only logged; the data list is not read.
        /// </summary>
        public override void RequestComplete(string requestId, List<object> data)
        {
            Log.Info("RequestComplete: " + requestId);
        }
    }
}
