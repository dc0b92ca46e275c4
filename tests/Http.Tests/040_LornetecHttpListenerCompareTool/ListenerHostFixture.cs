using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool;
using Lornetec.HttpListener.CompareTool.Config;
using Xunit;

namespace Lornetec.Http.Tests
{
    /// <summary>
    /// One listener (AspNetCoreHost, as the foreground program starts it) on a free port set through
    /// the HttpListener CommunicationPort setting. Local app data points at a scratch folder, so the
    /// settings file and Office's cloud font cache are the test's own. No desktop app is running.
    /// </summary>
    public sealed class ListenerHostFixture : IDisposable
    {
        public const string FontFamily = "Test Sans";
        public const string FontFile = "TestSans-BoldItalic.otf";

        public string DataHome { get; } = Path.Combine(Path.GetTempPath(), "lornetec-http-tests-" + Guid.NewGuid().ToString("N"));
        public int Port { get; }
        public AspNetCoreHost Host { get; }
        public HttpClient Client { get; }
        public byte[] FontBytes { get; } = MinimalFont(weight: 700, italic: true);

        public ListenerHostFixture()
        {
            // Before any setting is read: the settings backend and the font cache both live under it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            var fontFolder = Path.Combine(DataHome, "Microsoft", "FontCache", "session-1", "CloudFonts", FontFamily);
            Directory.CreateDirectory(fontFolder);
            File.WriteAllBytes(Path.Combine(fontFolder, FontFile), FontBytes);

            Port = FreePort();
            HttpListenerConfigurationRegistry.CommunicationPort.Value = Port.ToString();

            Host = new AspNetCoreHost(new HttpListenerConfig(), new EnvironmentPipeNameProvider(NamedPipeServerConstants.Instance));
            var response = Host.Run();
            Assert.True(response.Success, response.ErrorMessage);

            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/"), Timeout = TimeSpan.FromSeconds(60) };
        }

        public void Dispose()
        {
            Client.Dispose();
            Host.Dispose();
            try { Directory.Delete(DataHome, recursive: true); } catch (IOException) { }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>An sfnt with one table, OS/2, holding the weight class and the italic bit.</summary>
        private static byte[] MinimalFont(int weight, bool italic)
        {
            var bytes = new byte[12 + 16 + 64];
            bytes[0] = 0x4F; bytes[1] = 0x54; bytes[2] = 0x54; bytes[3] = 0x4F; // "OTTO"
            bytes[5] = 1; // numTables
            bytes[12] = (byte)'O'; bytes[13] = (byte)'S'; bytes[14] = (byte)'/'; bytes[15] = (byte)'2';
            bytes[23] = 28; // table offset
            bytes[27] = 64; // table length
            bytes[28 + 4] = (byte)(weight >> 8); bytes[28 + 5] = (byte)weight;
            bytes[28 + 63] = (byte)(italic ? 1 : 0);
            return bytes;
        }
    }

    [CollectionDefinition(Name)]
    public sealed class ListenerHostCollection : ICollectionFixture<ListenerHostFixture>
    {
        public const string Name = "Listener host";
    }
}
