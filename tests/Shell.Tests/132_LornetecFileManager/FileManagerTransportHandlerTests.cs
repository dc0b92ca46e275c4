/*
 * Drives FileManagerTransportHandler end to end through a TransportHost. Tests feed JSON query or
 * command messages into HandleMessage, and the handler calls a provider backed by a temp folder.
 * The handler's answers come back as script strings, which the host passes to a collecting
 * callback. Answer polls those scripts for a query id and splits out whether the query was
 * resolved or rejected, and with what value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.FileManager;
using Lornetec.WebFrame.Abstractions.Transport;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lornetec.Shell.Tests
{
    /// <summary>
    /// xUnit builds one instance per test, so the constructor and Dispose bracket each test with
    /// its own folder, holding a Contracts subfolder and an a.docx file, and its own host.
    /// </summary>
    public class FileManagerTransportHandlerTests : IDisposable
    {
        /// <summary>
        /// Test-side provider over a local folder: the locator path is the folder's path segments.
        /// </summary>
        private sealed class LocalFolderProvider : IFileManagerFileProvider
        {
            /// <summary>
            /// Written by SetLastLocation and read back in the folder.setLast test.
            /// </summary>
            public IItemLocator Last;

            public void SetHeavyUsageModeEnabled(bool enabled)
            {
            }

            /// <summary>
            /// The first segment is the absolute temp root, so combining all segments gives a full
            /// path.
            /// </summary>
            private static string ToPath(IItemLocator locator) => Path.Combine(locator.Path.ToArray());

            public Task<IFileManagerResult> GetItemDetails(IItemLocator locator)
            {
                var dir = new DirectoryInfo(ToPath(locator));
                // A missing folder is answered with a 404 failure result, not an exception.
                if (!dir.Exists)
                    return Task.FromResult<IFileManagerResult>(new FailureResult(404, "Not found: " + dir.Name));
                // Children are sorted ordinally, and each child locator extends the parent's path
                // by one name. So the root lists "Contracts" before "a.docx", because uppercase C
                // sorts before lowercase a.
                var details = new FolderDetails
                {
                    Kind = EFolderDetailsKind.Folder,
                    DisplayName = dir.Name,
                    Id = dir.FullName,
                    Locator = locator,
                    Children = dir.EnumerateFileSystemInfos()
                        .OrderBy(i => i.Name, StringComparer.Ordinal)
                        .Select(i => (IItemLocator)new ItemLocator(locator.Path.Concat(new[] { i.Name }).ToList()))
                        .ToList(),
                };
                return Task.FromResult<IFileManagerResult>(new SuccessResult(details));
            }

            /// <summary>
            /// Drops the last segment; Take with a negative count yields an empty path for an empty
            /// locator.
            /// </summary>
            public Task<IFileManagerResult> GetParentLocator(IItemLocator locator) =>
                Task.FromResult<IFileManagerResult>(new SuccessResult(new ItemLocator(locator.Path.Take(locator.Path.Count - 1).ToList())));

            public Task<IFileManagerResult> CreateFolderItem(IItemLocator destinationLocator, string name)
            {
                Directory.CreateDirectory(Path.Combine(ToPath(destinationLocator), name));
                return Task.FromResult<IFileManagerResult>(new SuccessResult(new ItemLocator(destinationLocator.Path.Concat(new[] { name }).ToList())));
            }

            public Task<IFileManagerResult> RenameItem(IItemLocator locator, string name) => throw new NotSupportedException();
            /// <summary>
            /// The exception message "locked" is what the delete test expects back as the
            /// rejection.
            /// </summary>
            public Task<IFileManagerResult> DeleteItem(IItemLocator locator) => throw new IOException("locked");
            public IInputFile MapLocatorToInputFile(IItemLocator locator) => throw new NotSupportedException();
            public IItemLocator MapInputFileToLocator(IInputFile inputFile) => throw new NotSupportedException();
            public void SaveFile(IItemLocator destinationLocator, string localPath, string name) => throw new NotSupportedException();
            public IItemLocator GetLastLocation() => Last;
            public void SetLastLocation(IItemLocator locator) => Last = locator;
        }

        private readonly string _root;
        private readonly List<string> _scripts = new();
        private readonly TransportHost _host;
        private readonly LocalFolderProvider _provider = new();
        private readonly FileManagerTransportHandler _handler;

        public FileManagerTransportHandlerTests()
        {
            _root = Path.Combine(Path.GetTempPath(), "lornetec-fm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_root, "Contracts"));
            File.WriteAllText(Path.Combine(_root, "a.docx"), "x");
            // Scripts are recorded under the same lock that Answer takes while polling.
            _host = new TransportHost(s => { lock (_scripts) _scripts.Add(s); });
            _handler = new FileManagerTransportHandler(_host, _provider);
        }

        public void Dispose()
        {
            // The host is disposed before the folder tree is deleted recursively.
            _host.Dispose();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Builds a locator such as {"path":[root, "Contracts"]}, matching the provider's path
        /// segments.
        /// </summary>
        private string RootLocatorJson(params string[] extra) =>
            JsonConvert.SerializeObject(new { path = new[] { _root }.Concat(extra).ToArray() });

        /// <summary>
        /// Name and id are concatenated without escaping, so they must be plain text; the payload
        /// is inserted as raw JSON.
        /// </summary>
        private void Query(string name, string id, string payloadJson) =>
            _host.HandleMessage("{\"type\":\"query\",\"name\":\"" + name + "\",\"queryId\":\"" + id + "\",\"payload\":" + payloadJson + "}");

        /// <summary>Returns (kind, argument) of the script answering the query; resolve arguments are parsed JSON.</summary>
        private (string kind, JToken arg) Answer(string id)
        {
            // Polls up to 200 times with 10 ms sleeps, about two seconds, before throwing a
            // TimeoutException.
            for (var i = 0; i < 200; i++)
            {
                string script;
                // An answer script is found by the quoted id followed by a comma and a space.
                lock (_scripts) script = _scripts.FirstOrDefault(s => s.Contains("(\"" + id + "\", "));
                if (script != null)
                {
                    // Any matching script that does not name resolveQuery counts as a rejection.
                    var kind = script.Contains("resolveQuery") ? "resolve" : "reject";
                    // The argument is a JSON string literal running from after the first
                    // comma-space to two characters before the end. A resolved literal is parsed
                    // again as JSON, while a rejected one is kept as plain text.
                    var start = script.IndexOf(", ", StringComparison.Ordinal) + 2;
                    var literal = JsonConvert.DeserializeObject<string>(script.Substring(start, script.Length - start - 2));
                    return (kind, kind == "resolve" ? JToken.Parse(literal) : new JValue(literal));
                }
                Thread.Sleep(10);
            }
            throw new TimeoutException("no answer for " + id);
        }

        [Fact]
        public void Get_details_of_temp_folder_lists_its_children()
        {
            Query("item.getDetails", "q1", "{\"item\":" + RootLocatorJson() + "}");

            var (kind, result) = Answer("q1");
            Assert.Equal("resolve", kind);
            // The resolved details sit under "value", and each child's path array ends in its
            // name.
            Assert.Equal(Path.GetFileName(_root), result["value"]["displayName"].ToString());
            var childNames = result["value"]["children"].Select(c => c["path"].Last.ToString()).ToList();
            Assert.Equal(new[] { "Contracts", "a.docx" }, childNames);
        }

        [Fact]
        public void Get_details_without_item_is_rejected()
        {
            Query("item.getDetails", "q2", "{}");
            // An empty payload has no item, which the handler rejects with a fixed message. Answer
            // is called twice but finds the same script both times.
            Assert.Equal(("reject", "Invalid item locator"), (Answer("q2").kind, Answer("q2").arg.ToString()));
        }

        [Fact]
        public void Create_folder_makes_the_folder_and_empty_name_is_rejected()
        {
            Query("item.createFolder", "q3", "{\"destination\":" + RootLocatorJson("Contracts") + ",\"name\":\"2024\"}");
            Assert.Equal("resolve", Answer("q3").kind);
            Assert.True(Directory.Exists(Path.Combine(_root, "Contracts", "2024")));

            // An empty name is rejected even though the destination is valid.
            Query("item.createFolder", "q4", "{\"destination\":" + RootLocatorJson() + ",\"name\":\"\"}");
            Assert.Equal("Invalid destination or name", Answer("q4").arg.ToString());
        }

        [Fact]
        public void Provider_exception_becomes_rejection()
        {
            Query("item.delete", "q5", "{\"item\":" + RootLocatorJson("a.docx") + "}");
            var (kind, arg) = Answer("q5");
            Assert.Equal("reject", kind);
            Assert.Equal("locked", arg.ToString());
            // The rejection carries the exception's message, and the file is still there.
            Assert.True(File.Exists(Path.Combine(_root, "a.docx")));
        }

        [Fact]
        public void Move_is_always_rejected()
        {
            Query("item.move", "q6", "{\"item\":" + RootLocatorJson("a.docx") + "}");
            // The item is valid, so the rejection comes from the operation itself.
            Assert.Equal(("reject", "Move operation not supported"), (Answer("q6").kind, Answer("q6").arg.ToString()));
        }

        [Fact]
        public void Set_last_folder_is_stored_by_provider()
        {
            Query("folder.setLast", "q7", "{\"folder\":" + RootLocatorJson("Contracts") + "}");
            Assert.Equal("resolve", Answer("q7").kind);
            // The locator reaches SetLastLocation with its path segments unchanged.
            Assert.Equal(new[] { _root, "Contracts" }, _provider.GetLastLocation().Path);
        }

        [Fact]
        public void Get_config_reports_local_provider()
        {
            // The payload is JSON null; the reply names the provider "local".
            Query("provider.getConfig", "q8", "null");
            var (kind, result) = Answer("q8");
            Assert.Equal("resolve", kind);
            Assert.Equal("local", result["value"]["providerName"].ToString());
        }

        [Fact]
        public void Save_for_local_provider_signals_completion_marker()
        {
            IReadOnlyCollection<IInputFile> done = null;
            _handler.OnDone = files => done = files;

            // The provider's SaveFile throws, yet this query resolves and OnDone receives a single
            // SaveCompletedMarker.
            Query("file.save", "q9", "{\"providerId\":\"local\",\"destination\":" + RootLocatorJson() + ",\"saveFileLocalPath\":\"c:/tmp/a.docx\",\"name\":\"a.docx\"}");

            Assert.Equal("resolve", Answer("q9").kind);
            Assert.IsType<SaveCompletedMarker>(Assert.Single(done));
        }

        [Fact]
        public void Log_event_command_maps_level_and_falls_back_to_log()
        {
            var levels = new List<ELogLevel>();
            _handler.OnLogEvent = (_, level) => levels.Add(level);

            // A command has no queryId, so the result is observed through OnLogEvent; the unknown
            // level "nonsense" maps to Log.
            _host.HandleMessage("{\"type\":\"command\",\"name\":\"log.event\",\"payload\":{\"message\":\"m\",\"level\":\"nonsense\"}}");

            Assert.Equal(new[] { ELogLevel.Log }, levels);
        }
    }
}
