/*
 * Drives one running listener host over HTTP through the shared collection fixture. The tests
 * cover the routes the host answers itself and the replies it gives when no desktop app is
 * reachable. Every test shares the fixture's client and port, so uploads and heartbeats from one
 * test stay in the host for the next. For that reason the heartbeat test uses a fresh instance id
 * and picks out only its own entry.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool;
using Lornetec.HttpListener.CompareTool.Config;
using Xunit;

namespace Lornetec.Http.Tests
{
    /// <summary>
    /// The routes the listener answers itself, through the running host; and the replies it
    /// gives for routes it forwards when no desktop app is running.
    /// </summary>
    [Collection(ListenerHostCollection.Name)]
    public sealed class AspNetCoreHostTests
    {
        private readonly ListenerHostFixture _host;

        public AspNetCoreHostTests(ListenerHostFixture host)
        {
            _host = host;
        }

        private HttpClient Client => _host.Client;

        private static async Task<JsonElement> Json(HttpResponseMessage response) =>
            JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

        private static StringContent JsonBody(string json) => new(json, Encoding.UTF8, "application/json");

        [Fact]
        public async Task Ping_answers_as_the_desktop_host()
        {
            var response = await Client.GetAsync("ping");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("desktop", (await Json(response)).GetProperty("host_type").GetString());
        }

        [Fact]
        public async Task Health_reports_unhealthy_with_503_when_no_desktop_answers()
        {
            var response = await Client.GetAsync("v2/health");

            // With no desktop reachable, health answers 503 with status unhealthy, while api_mode
            // still names the desktop mode.
            Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
            var body = await Json(response);
            Assert.Equal("unhealthy", body.GetProperty("status").GetString());
            Assert.Equal("desktop", body.GetProperty("api_mode").GetString());
        }

        [Fact]
        public async Task File_upload_returns_a_token_whose_temp_file_holds_the_bytes()
        {
            var bytes = Encoding.UTF8.GetBytes("hello from the test");
            using var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(bytes);
            file.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
            // The form part is named "file" and carries the name hello.txt, which the reply echoes
            // as file_name.
            form.Add(file, "file", "hello.txt");

            var upload = await Client.PostAsync("files/upload", form);

            Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
            var body = await Json(upload);
            Assert.True(body.GetProperty("success").GetBoolean());
            Assert.Equal("hello.txt", body.GetProperty("file_name").GetString());
            // file_size is the 19 bytes of the UTF-8 text.
            Assert.Equal(bytes.Length, body.GetProperty("file_size").GetInt64());

            // The returned token alone is enough to fetch the stored bytes back, together with the
            // original name in Content-Disposition.
            var stored = await Client.GetAsync("v2/temp-files/" + body.GetProperty("token").GetString());
            Assert.Equal(HttpStatusCode.OK, stored.StatusCode);
            Assert.Equal(bytes, await stored.Content.ReadAsByteArrayAsync());
            Assert.Equal("hello.txt", stored.Content.Headers.ContentDisposition?.FileName);
        }

        [Fact]
        public async Task File_upload_without_multipart_content_is_a_bad_request()
        {
            // A JSON body on the file route is refused with 400 because it carries no multipart
            // form.
            var response = await Client.PostAsync("files/upload", JsonBody("{}"));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task Text_upload_without_a_file_name_is_stored_under_the_default_name()
        {
            // No file_name is sent, so the reply shows the default text_upload.txt, and
            // content_length is the 16 characters of the text.
            var response = await Client.PostAsync("text/upload", JsonBody("{\"content\":\"some pasted text\"}"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = await Json(response);
            Assert.Equal("text_upload.txt", body.GetProperty("file_name").GetString());
            Assert.Equal("some pasted text".Length, body.GetProperty("content_length").GetInt32());

            var stored = await Client.GetAsync("v2/temp-files/" + body.GetProperty("token").GetString());
            Assert.Equal("some pasted text", await stored.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Text_upload_with_empty_content_is_a_bad_request()
        {
            var response = await Client.PostAsync("text/upload", JsonBody("{\"content\":\"\",\"file_name\":\"a.txt\"}"));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task An_unknown_token_has_no_temp_file()
        {
            // A freshly generated GUID was never issued as a token, so the lookup gives 404.
            var response = await Client.GetAsync("v2/temp-files/" + Guid.NewGuid().ToString("N"));

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }

        [Fact]
        public async Task A_heartbeat_lists_the_file_as_open_even_without_the_desktop()
        {
            var instanceId = "test-" + Guid.NewGuid().ToString("N");
            // In the C# literal, four backslashes become two in the JSON text and one in the
            // parsed value, so the path sent is C:\docs\report.docx.
            var heartbeat = await Client.PostAsync("v2/files/heartbeat", JsonBody(
                "{\"instanceId\":\"" + instanceId + "\",\"filePath\":\"C:\\\\docs\\\\report.docx\",\"fileName\":\"report.docx\",\"source\":\"word\"}"));

            Assert.Equal(HttpStatusCode.OK, heartbeat.StatusCode);
            Assert.Equal("active", (await Json(heartbeat)).GetProperty("status").GetString());

            var open = await Json(await Client.GetAsync("v2/files/open"));
            var entry = open.GetProperty("open_files").EnumerateArray()
                .Single(f => f.GetProperty("instance_id").GetString() == instanceId);
            Assert.Equal("report.docx", entry.GetProperty("file_name").GetString());
            // The heartbeat entry is listed even though native_available is false, which matches a
            // host running with no desktop app.
            Assert.False(open.GetProperty("metadata").GetProperty("native_available").GetBoolean());
        }

        [Fact]
        public async Task Cloud_fonts_list_the_family_faces_with_their_weight_and_style_and_serve_the_file()
        {
            // The family name contains a space, so it goes into the query escaped as Test%20Sans.
            var family = Uri.EscapeDataString(ListenerHostFixture.FontFamily);

            var listing = await Client.GetAsync("v2/redline-in-email/fonts?family=" + family);

            Assert.Equal(HttpStatusCode.OK, listing.StatusCode);
            var face = (await Json(listing)).GetProperty("faces").EnumerateArray().Single();
            Assert.Equal(ListenerHostFixture.FontFile, face.GetProperty("file").GetString());
            // The fixture wrote this face with weight class 700 and its italic bit set.
            Assert.Equal(700, face.GetProperty("weight").GetInt32());
            Assert.Equal("italic", face.GetProperty("style").GetString());

            var file = await Client.GetAsync($"v2/redline-in-email/fonts/file?family={family}&name={Uri.EscapeDataString(ListenerHostFixture.FontFile)}");
            Assert.Equal(HttpStatusCode.OK, file.StatusCode);
            Assert.Equal("font/otf", file.Content.Headers.ContentType?.MediaType);
            Assert.Equal(_host.FontBytes, await file.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task Cloud_fonts_do_not_reach_outside_the_font_cache()
        {
            var unknown = await Client.GetAsync("v2/redline-in-email/fonts?family=No%20Such%20Family");
            // Using ".." as the family would point one folder above the family folders; both this
            // request and the unknown family get 404 instead of a file.
            var escaping = await Client.GetAsync("v2/redline-in-email/fonts/file?family=..&name=settings.json");

            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, escaping.StatusCode);
        }

        [Fact]
        public async Task Telemetry_is_received_but_not_sent_while_the_desktop_cannot_confirm_the_setting()
        {
            var response = await Client.PostAsync("v2/telemetry/track", JsonBody(
                "{\"events\":[{\"title\":\"one\"},{\"title\":\"two\"}],\"source\":\"test\",\"sessionId\":\"s-1\"}"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = await Json(response);
            // Both events are counted as received, but none is processed while the status is
            // disabled.
            Assert.Equal("disabled", body.GetProperty("status").GetString());
            Assert.Equal(2, body.GetProperty("eventsReceived").GetInt32());
            Assert.Equal(0, body.GetProperty("eventsProcessed").GetInt32());
        }

        [Fact]
        public async Task A_forwarded_html_request_without_the_desktop_gets_the_no_response_error()
        {
            var response = await Client.GetAsync("html/version");

            // A forwarded route with nothing to forward to is answered with 500 and a JSON error
            // named no_response.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            var body = await Json(response);
            Assert.Equal("no_response", body.GetProperty("name").GetString());
            Assert.Contains("make sure that Lornetec is running", body.GetProperty("message").GetString());
        }

        [Fact]
        public void A_second_host_on_the_same_port_reports_an_error_instead_of_running()
        {
            // The second host reads the same configuration as the fixture, so it tries the port
            // the fixture already holds.
            using var second = new AspNetCoreHost(new HttpListenerConfig(), new EnvironmentPipeNameProvider(NamedPipeServerConstants.Instance));

            var response = second.Run();

            // Run reports the failure through its result instead of throwing, and afterwards the
            // port setting still reads as the fixture's port.
            Assert.False(response.Success);
            Assert.Equal(_host.Port.ToString(), new HttpListenerConfig().CommunicationPort);
        }
    }
}
