/*
 * Tests AvaloniaWebFrameHost by driving a WebView that lets the test invoke the registered
 * cefBridge object, raise context creation and load resources, and that records each script the
 * host runs. Each test builds a WebView and a host on an address and registers handlers on
 * host.Transport. It then plays the page by sending JSON through cefBridge.send and checks the
 * handler calls or the scripts sent back. The last test serves files from a temporary root through
 * the custom scheme.
 */
using System;
using System.IO;
using System.Linq;
using Lornetec.WebFrame.Avalonia;
using Newtonsoft.Json.Linq;
using WebViewControl;
using Xunit;

namespace Lornetec.Shell.Tests
{
    /// <summary>
    /// Messages between a page and C# through AvaloniaWebFrameHost, with the WebView stand-in playing
    /// the page: it calls the registered window.cefBridge and records the script the host runs.
    /// </summary>
    public class AvaloniaWebFrameHostTests
    {
        /// <summary>
        /// Builds the command envelope the page sends; a null payload stays null instead of going
        /// through FromObject.
        /// </summary>
        private static string Command(string name, object payload) =>
            new JObject { ["type"] = "command", ["name"] = name, ["payload"] = payload == null ? null : JToken.FromObject(payload) }.ToString();

        [Fact]
        public void PageCommandReachesTheHandlerRegisteredOnTheTransport()
        {
            var webView = new WebView();
            // The host navigates the view to the address it is given, as the Address check shows.
            using var host = new AvaloniaWebFrameHost(webView, "app://bundle/index.html");
            JToken received = null;
            host.Transport.OnCommand("document.open", payload => received = payload);

            // Acts as the page, calling send on the bridge object with the serialised command.
            webView.InvokeJavascriptObject("cefBridge", "send", Command("document.open", new { id = 42 }));

            Assert.Equal("app://bundle/index.html", webView.Address);
            Assert.Equal(42, (int)received["id"]);
        }

        [Fact]
        public void PageQueryIsAnsweredByScriptRunInTheView()
        {
            var webView = new WebView();
            using var host = new AvaloniaWebFrameHost(webView, "app://bundle/");
            // The handler answers with Count = folder × 2, so folder 3 gives 6; the lowercase
            // "count" in the script shows the names are camel-cased.
            host.Transport.OnQuery("files.count", (queryId, payload) =>
                host.Transport.ResolveQuery(queryId, new { Count = (int)payload["folder"] * 2 }));

            var query = new JObject { ["type"] = "query", ["name"] = "files.count", ["queryId"] = "q-7", ["payload"] = new JObject { ["folder"] = 3 } };
            webView.InvokeJavascriptObject("cefBridge", "send", query.ToString());

            // Exactly one resolveQuery script must have run, carrying the query id and the result.
            var script = Assert.Single(webView.ExecutedScripts, s => s.Contains("resolveQuery"));
            Assert.Contains("\"q-7\"", script);
            Assert.Contains("count", script);
            Assert.Contains("6", script);
        }

        [Fact]
        public void UnknownPageQueryIsRejectedSoThePagePromiseSettles()
        {
            var webView = new WebView();
            using var host = new AvaloniaWebFrameHost(webView, "app://bundle/");

            // No handler is registered for "nope", so the host rejects query q1 instead of leaving
            // it unanswered.
            webView.InvokeJavascriptObject("cefBridge", "send", "{\"type\":\"query\",\"name\":\"nope\",\"queryId\":\"q1\"}");

            Assert.Contains(webView.ExecutedScripts, s => s.StartsWith("window.transport?.rejectQuery(\"q1\""));
        }

        [Fact]
        public void AppReadyRunsBeforeAppReadyThenSignalsReadyEvenWhenAHandlerThrows()
        {
            var webView = new WebView();
            using var host = new AvaloniaWebFrameHost(webView, "app://bundle/");
            var readyScriptsSeenByHandler = -1;
            // The first handler counts the setReady scripts already run; 0 shows BeforeAppReady
            // fires before setReady is sent.
            host.BeforeAppReady += (_, _) => readyScriptsSeenByHandler = webView.ExecutedScripts.Count(s => s.Contains("setReady"));
            // The second handler throws, yet the asserts show the ready flag set and exactly one
            // setReady script sent.
            host.BeforeAppReady += (_, _) => throw new InvalidOperationException("boom");

            webView.InvokeJavascriptObject("cefBridge", "send", Command("app.ready", null));

            Assert.Equal(0, readyScriptsSeenByHandler);
            Assert.True(host.Transport.IsReady);
            Assert.Single(webView.ExecutedScripts, s => s == "window.transport?.setReady();");
        }

        [Fact]
        public void MainFrameContextGetsConsoleBridgeAndStagedMountButSubframesGetNothing()
        {
            var webView = new WebView();
            using var host = new AvaloniaWebFrameHost(webView, "app://bundle/",
                new AvaloniaWebFrameHostOptions { StagedAppName = "FileManager", CustomMountFunction = "mountApp", MountConfig = new { Mode = 1 } });

            // A non-empty frame name is treated as a subframe, and nothing is run in it.
            webView.RaiseJavascriptContextCreated("child-frame");
            Assert.Empty(webView.ExecutedScripts);

            // The empty name is the main frame: the console bridge script runs first, then the
            // staging script for FileManager.
            webView.RaiseJavascriptContextCreated("");
            Assert.Equal(2, webView.ExecutedScripts.Count);
            Assert.Contains("__shellConsoleBridged", webView.ExecutedScripts[0]);
            Assert.Contains("bundledAppManager.stage('FileManager')", webView.ExecutedScripts[1]);
            // MountConfig is serialised camel-cased; spaces are removed before the check, so the
            // result does not depend on formatting.
            Assert.Contains("\"mode\":1", webView.ExecutedScripts[1].Replace(" ", ""));
            // With StagedAppName set, the custom mount function does not appear in the staging
            // script.
            Assert.DoesNotContain("mountApp", webView.ExecutedScripts[1]);
        }

        [Fact]
        public void LocalFilesAreServedOnTheSchemeOnlyAndNeverFromOutsideTheRoot()
        {
            var root = Path.Combine(Path.GetTempPath(), "webframe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                File.WriteAllText(Path.Combine(root, "index.html"), "<script crossorigin=\"anonymous\" src=\"a.js\"></script>");
                File.WriteAllText(Path.Combine(root, "a.js"), "var a = 1;");
                // The file is written next to the root, outside it, with a name tied to the root
                // so that runs do not clash.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(root), "secret-" + Path.GetFileName(root) + ".txt"), "secret");
                var webView = new WebView();
                using var host = new AvaloniaWebFrameHost(webView, "bundles://app.local/",
                    new AvaloniaWebFrameHostOptions { LocalFilesRoot = root, CustomSchemeName = "bundles" });

                var index = webView.LoadResource("bundles://app.local/");
                // The root URL serves index.html with the crossorigin="anonymous" attribute
                // removed from the script tag.
                Assert.Equal("<script src=\"a.js\"></script>", new StreamReader(index.Response).ReadToEnd());

                var js = webView.LoadResource("bundles://app.local/a.js");
                Assert.Equal(".js", js.ResponseExtension);
                // The stream is disposed so the file is not held open when the folder is deleted.
                js.Response.Dispose();

                // Only the configured "bundles" scheme is handled; https requests are left to the
                // view.
                var otherScheme = webView.LoadResource("https://app.local/a.js");
                Assert.False(otherScheme.Handled);

                // %2E%2E is a percent-encoded "..", so this path climbs out of the root; the
                // request is cancelled with no response.
                var escape = webView.LoadResource("bundles://app.local/%2E%2E/secret-" + Path.GetFileName(root) + ".txt");
                Assert.True(escape.IsCanceled);
                Assert.Null(escape.Response);

                // A file that does not exist is cancelled too.
                var missing = webView.LoadResource("bundles://app.local/missing.css");
                Assert.True(missing.IsCanceled);
            }
            finally
            {
                // Removes the outside file and the root folder even when an assertion fails.
                File.Delete(Path.Combine(Path.GetDirectoryName(root), "secret-" + Path.GetFileName(root) + ".txt"));
                Directory.Delete(root, true);
            }
        }
    }
}
