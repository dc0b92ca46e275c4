/*
 * Drives TransportHost directly. Messages go in as JSON strings through HandleMessage, and replies
 * come out as window.transport?… scripts captured by the callback given to the host. NewHost
 * returns that host together with the list the callback appends to. Most tests dispatch
 * synchronously and read the list at once; the QueryHandler tests poll it with WaitForScript under
 * the same lock. The settings tests put a SettingsBinder on the host, then subscribe to a setting
 * and send commands to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.WebFrame.Abstractions.Queries;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lornetec.Shell.Tests
{
    public class TransportHostTests
    {
        private static (TransportHost host, List<string> scripts) NewHost()
        {
            var scripts = new List<string>();
            // The list is locked so the callback can append from another thread while
            // WaitForScript reads it.
            var host = new TransportHost(s => { lock (scripts) scripts.Add(s); });
            return (host, scripts);
        }

        [Fact]
        public void Command_from_page_reaches_registered_handler_with_payload()
        {
            var (host, _) = NewHost();
            using (host)
            {
                JToken received = null;
                host.OnCommand("doc.open", p => received = p);

                // The handler receives the payload as a JToken, from which the path is read.
                host.HandleMessage("{\"type\":\"command\",\"name\":\"doc.open\",\"payload\":{\"path\":\"a.docx\"}}");

                Assert.Equal("a.docx", received?["path"]?.ToString());
            }
        }

        [Fact]
        public void Batch_dispatches_each_message_in_order()
        {
            var (host, _) = NewHost();
            using (host)
            {
                var seen = new List<string>();
                host.OnCommand("a", _ => seen.Add("a"));
                host.OnCommand("b", _ => seen.Add("b"));

                // The 42 inside the batch is not a message object; it is skipped, and "a" and "b"
                // still run in order.
                host.HandleMessage("{\"type\":\"batch\",\"messages\":[{\"type\":\"command\",\"name\":\"a\"},42,{\"type\":\"command\",\"name\":\"b\"}]}");

                Assert.Equal(new[] { "a", "b" }, seen);
            }
        }

        [Fact]
        public void App_ready_command_sets_ready_and_raises_event_instead_of_handler()
        {
            var (host, _) = NewHost();
            using (host)
            {
                var handlerCalled = false;
                var readyRaised = false;
                // app.ready is taken by the host itself: it sets IsReady and raises OnAppReady,
                // and the handler registered under that name is not called.
                host.OnCommand("app.ready", _ => handlerCalled = true);
                host.OnAppReady += (_, _) => readyRaised = true;

                host.HandleMessage("{\"type\":\"command\",\"name\":\"app.ready\"}");

                Assert.True(host.IsReady);
                Assert.True(readyRaised);
                Assert.False(handlerCalled);
            }
        }

        [Fact]
        public void Malformed_json_is_swallowed()
        {
            var (host, scripts) = NewHost();
            using (host)
            {
                // Unparseable input throws nothing out of HandleMessage and sends no script.
                host.HandleMessage("{not json");
                Assert.Empty(scripts);
            }
        }

        [Fact]
        public void Query_goes_to_handler_with_its_id_and_resolve_sends_script()
        {
            var (host, scripts) = NewHost();
            using (host)
            {
                // With n = 2 the handler returns Count 3; this result is serialised camel-cased
                // and then sent as a JSON string, hence the escaped quotes expected below.
                host.OnQuery("doc.count", (id, payload) => host.ResolveQuery(id, new { Count = payload["n"].Value<int>() + 1 }));

                host.HandleMessage("{\"type\":\"query\",\"name\":\"doc.count\",\"queryId\":\"q1\",\"payload\":{\"n\":2}}");

                var script = Assert.Single(scripts);
                Assert.StartsWith("window.transport?.resolveQuery(\"q1\", ", script);
                Assert.Contains("{\\\"count\\\":3}", script);
            }
        }

        [Fact]
        public void Unknown_query_is_rejected_and_query_without_id_is_dropped()
        {
            var (host, scripts) = NewHost();
            using (host)
            {
                // A query with no queryId cannot be answered, so it is dropped without a script.
                host.HandleMessage("{\"type\":\"query\",\"name\":\"nope\"}");
                Assert.Empty(scripts);

                // With an id, the unknown query is rejected with a message naming it.
                host.HandleMessage("{\"type\":\"query\",\"name\":\"nope\",\"queryId\":\"q9\"}");
                var script = Assert.Single(scripts);
                Assert.Equal("window.transport?.rejectQuery(\"q9\", \"Query 'nope' not implemented\");", script);
            }
        }

        [Fact]
        public void PushEvent_sends_payload_as_camel_case_json_string()
        {
            var (host, scripts) = NewHost();
            using (host)
            {
                // The payload is serialised camel-cased, so FileName becomes fileName, and is sent
                // as a quoted JSON string.
                host.PushEvent("doc.saved", new { FileName = "x" });
                Assert.Equal("window.transport?.pushEvent(\"doc.saved\", \"{\\\"fileName\\\":\\\"x\\\"}\");", Assert.Single(scripts));
            }
        }

        [Fact]
        public void PushError_raises_local_event_and_sends_app_error_event()
        {
            var (host, scripts) = NewHost();
            using (host)
            {
                TransportErrorEventArgs args = null;
                host.OnError += (_, e) => args = e;

                // A single call both raises OnError locally, with source "csharp", and sends an
                // app.error event to the page.
                host.PushError("boom");

                Assert.Equal("boom", args.Message);
                Assert.Equal("csharp", args.Source);
                Assert.StartsWith("window.transport?.pushEvent(\"app.error\"", Assert.Single(scripts));
            }
        }

        /// <summary>
        /// Registered under "math.addOne". A negative request throws inside HandleAsync before any
        /// task exists, and the failure test shows that exception's message still becomes the
        /// rejection.
        /// </summary>
        private sealed class AddOneQuery : QueryHandler<int, int>
        {
            public AddOneQuery() : base("math.addOne") { }
            public override Task<int> HandleAsync(int request) =>
                request < 0 ? throw new InvalidOperationException("negative") : Task.FromResult(request + 1);
        }

        /// <summary>
        /// Polls up to 200 times at 25 ms, about 5 seconds, for the first resolve or reject script;
        /// it returns null on timeout, which fails the comparison.
        /// </summary>
        private static string WaitForScript(List<string> scripts)
        {
            for (var i = 0; i < 200; i++)
            {
                lock (scripts)
                {
                    var found = scripts.FirstOrDefault(s => s.Contains("resolveQuery") || s.Contains("rejectQuery"));
                    if (found != null) return found;
                }
                Thread.Sleep(25);
            }
            return null;
        }

        [Fact]
        public void Query_handler_resolves_with_response()
        {
            var (host, scripts) = NewHost();
            using (host)
            {
                new AddOneQuery().Register(host);
                host.HandleMessage("{\"type\":\"query\",\"name\":\"math.addOne\",\"queryId\":\"q2\",\"payload\":41}");
                // 41 plus one is sent back as the JSON string "42".
                Assert.Equal("window.transport?.resolveQuery(\"q2\", \"42\");", WaitForScript(scripts));
            }
        }

        [Fact]
        public void Query_handler_failure_rejects_with_message()
        {
            var (host, scripts) = NewHost();
            using (host)
            {
                new AddOneQuery().Register(host);
                host.HandleMessage("{\"type\":\"query\",\"name\":\"math.addOne\",\"queryId\":\"q3\",\"payload\":-1}");
                Assert.Equal("window.transport?.rejectQuery(\"q3\", \"negative\");", WaitForScript(scripts));
            }
        }

        [Fact]
        public void Subscribe_pushes_setting_and_setting_command_stores_value_and_pushes_back()
        {
            var (host, scripts) = NewHost();
            using (host)
            using (var binder = new SettingsBinder(host))
            {
                var stored = 3;
                SettingChangedEventArgs changed = null;
                binder.OnSettingChanged += (_, e) => changed = e;
                // "zoom" is the state key and "zoom.set" the command that writes through the
                // setter into stored.
                binder.RegisterSetting(new Setting<int>("zoom", "zoom.set", () => stored, v => stored = v));

                // Subscribing pushes the current value, 3, as JSON text.
                host.HandleMessage("{\"type\":\"subscribe\",\"name\":\"zoom\"}");
                Assert.Equal("window.transport?.pushState(\"zoom\", \"3\");", Assert.Single(scripts));

                // The command stores 7, raises OnSettingChanged with the key and the JSON "7", and
                // pushes the new state.
                host.HandleMessage("{\"type\":\"command\",\"name\":\"zoom.set\",\"payload\":7}");
                Assert.Equal(7, stored);
                Assert.Equal("zoom", changed.StateKey);
                Assert.Equal("7", changed.JsonValue);
                Assert.Equal("window.transport?.pushState(\"zoom\", \"7\");", scripts.Last());

                // A value the setting rejects is not announced, and the page gets the stored value back.
                changed = null;
                var pushes = scripts.Count;
                // "big" is not an int: stored stays 7, no change is raised, and exactly one push
                // sends 7 back.
                host.HandleMessage("{\"type\":\"command\",\"name\":\"zoom.set\",\"payload\":\"big\"}");
                Assert.Equal(7, stored);
                Assert.Null(changed);
                Assert.Equal(pushes + 1, scripts.Count);
                Assert.Equal("window.transport?.pushState(\"zoom\", \"7\");", scripts.Last());
            }
        }

        [Fact]
        public void Setting_with_bad_json_keeps_stored_value()
        {
            var stored = 5;
            var setting = new Setting<int>("k", "k.set", () => stored, v => stored = v);
            // A non-number throws, while null is accepted and leaves the value alone, so stored
            // stays 5.
            Assert.ThrowsAny<Exception>(() => setting.SetValueFromJson("\"not a number\""));
            setting.SetValueFromJson(null);
            Assert.Equal(5, stored);
        }

        [Fact]
        public void Read_only_setting_registers_no_command()
        {
            var (host, scripts) = NewHost();
            using (host)
            using (var binder = new SettingsBinder(host))
            {
                // The string "1.0" is pushed as the JSON string "\"1.0\"".
                binder.RegisterSetting(new ReadOnlySetting("version", () => "1.0"));
                host.HandleMessage("{\"type\":\"subscribe\",\"name\":\"version\"}");
                // A subscription to an unknown name sends nothing, so only the version push is
                // recorded.
                host.HandleMessage("{\"type\":\"subscribe\",\"name\":\"unknown\"}");
                Assert.Equal("window.transport?.pushState(\"version\", \"\\\"1.0\\\"\");", Assert.Single(scripts));
            }
        }
    }
}
