/*
 * Starts the real worker executable under a child supervisor and checks how it behaves at startup.
 * StartAsync creates a 32-byte secret and hands it to the supervisor's watchdog. It begins
 * accepting the task pipe before the process starts, passes the pipe names and limits as
 * command-line options, and reads the first frame as the hello. The tests then check three things:
 * the hello's contents, exit code 20 after an unreadable warm-up fixture, and exit code 20 when no
 * task pipe is named. Worker owns the process, pipe and supervisor and releases all three in
 * DisposeAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.CompareRunner.Supervision;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Bind.Tests
{
    /// <summary>
    /// The real worker process, started under the child supervisor the way the engine's PipeWorkerPool.SpawnAsync starts
    /// it: a fresh secret through the watchdog pipe, the task pipe accepted before the start, and the hello carrying the
    /// secret back. (Tasks need a warmed worker, and warm-up activates the Aspose licences, which are not in this
    /// repository.)
    /// </summary>
    public sealed class WorkerProcessTests : IDisposable
    {
        /// <summary>
        /// Bounds every wait on the worker: the pipe accept, the hello, each later receive and the
        /// wait for exit.
        /// </summary>
        private static readonly TimeSpan Within = TimeSpan.FromSeconds(90);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory, used as
        /// scratch root and as the home of the fixture.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("bind-worker-").FullName;

        public void Dispose()
        {
            // Deletion errors are swallowed so that a file still in use at cleanup does not turn a
            // passing test into a failure.
            try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public async Task HelloCarriesTheSpawnSecretAndTheTaskKinds()
        {
            var fixture = Path.Combine(dir, "warm.pdf");
            // Only the hello is checked, and it arrives before warm-up, so this test does not
            // depend on how warm-up ends.
            File.WriteAllBytes(fixture, Pdf("warm up"));
            await using var worker = await Worker.StartAsync(dir, fixture);

            Assert.Equal(1, worker.Hello.Protocol);
            Assert.Equal(worker.Pid, worker.Hello.Pid);
            // Auth must be the base64 form of the very secret given to this process's watchdog,
            // tying the hello to this spawn.
            Assert.Equal(Convert.ToBase64String(worker.Secret), worker.Auth);
            Assert.Contains("text.extract", worker.Hello.Capabilities);
            Assert.Contains("convert.text", worker.Hello.Capabilities);
            Assert.Contains("verify.pages", worker.Hello.Capabilities);
        }

        [Fact]
        public async Task AWarmUpFixturePdfiumCannotOpenEndsTheWorkerWithTwentyAndNoHeartbeat()
        {
            var fixture = Path.Combine(dir, "warm.pdf");
            // Plain text with a .pdf name, so opening the fixture fails during warm-up.
            File.WriteAllText(fixture, "not a pdf at all");
            await using var worker = await Worker.StartAsync(dir, fixture);

            // Warm-up fails before any heartbeat: the task pipe just ends.
            await Assert.ThrowsAsync<EndOfStreamException>(() => worker.ReceiveAsync());
            // The same code 20 as the worker started with no task pipe below.
            Assert.Equal(20, await worker.ExitCodeAsync());
        }

        [Fact]
        public async Task WithoutATaskPipeTheWorkerEndsWithTwentyAtOnce()
        {
            // Worker.StartAsync is not used because it would wait for a task pipe connection and a
            // hello that never come.
            using var supervisor = ChildSupervisor.Create(Worker.MemoryLimit);
            // The watchdog still receives a secret; only the task pipe option is left out of the
            // arguments.
            var watchdog = supervisor.ReserveWatchdog(Task.FromResult((ReadOnlyMemory<byte>)RandomNumberGenerator.GetBytes(32)));
            var exe = Worker.Executable();
            using var process = supervisor.Start(exe, Path.GetDirectoryName(exe)!, new List<string> { "--watchdog-pipe", watchdog }, watchdog);

            // If the worker has not exited within 90 seconds, WaitForExitAsync throws
            // OperationCanceledException and the test fails.
            using var exit = new CancellationTokenSource(Within);
            await process.WaitForExitAsync(exit.Token);
            Assert.Equal(20, process.ExitCode);
        }

        /// <summary>A PDF with one page a line, each line written near the top of its page.</summary>
        internal static byte[] Pdf(params string[] lines)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (var line in lines)
                builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(line, 12, new UglyToad.PdfPig.Core.PdfPoint(72, 720), font);
            return builder.Build();
        }

        /// <summary>One worker process, started as PipeWorkerPool.SpawnAsync starts it.</summary>
        private sealed class Worker : IAsyncDisposable
        {
            /// <summary>
            /// Each Worker owns its own supervisor, created in StartAsync and disposed in
            /// DisposeAsync.
            /// </summary>
            private readonly IChildSupervisor supervisor;
            private readonly Process process;
            private readonly WorkerPipe pipe;

            private Worker(IChildSupervisor supervisor, Process process, WorkerPipe pipe)
            {
                this.supervisor = supervisor;
                this.process = process;
                this.pipe = pipe;
            }

            /// <summary>
            /// The order matters: the accept is started before the process so the pipe is listening
            /// when the worker connects. The watchdog is reserved with the secret before Start, and
            /// its name goes both into the arguments and to Start itself.
            /// </summary>
            public static async Task<Worker> StartAsync(string scratch, string warmUpFixture)
            {
                var supervisor = ChildSupervisor.Create(MemoryLimit);
                using var timeout = new CancellationTokenSource(Within);
                var secret = RandomNumberGenerator.GetBytes(32);
                var pipeName = WorkerPipe.NewName();
                var accept = WorkerPipe.AcceptAsync(pipeName, timeout.Token);
                // The secret is given as an already completed task.
                var watchdog = supervisor.ReserveWatchdog(Task.FromResult((ReadOnlyMemory<byte>)secret));
                var exe = Executable();
                var process = supervisor.Start(exe, Path.GetDirectoryName(exe)!, new List<string>
                {
                    "--watchdog-pipe", watchdog,
                    "--task-pipe", pipeName,
                    "--heartbeat-ms", "1000",
                    "--memory-limit", MemoryLimit.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    "--warmup-fixture", warmUpFixture,
                    "--scratch-root", scratch,
                }, watchdog);
                // Awaited only after Start, since the connection comes from the new process.
                var pipe = await accept;

                // The first frame is the hello, sent before warm-up.
                var first = await pipe.ReceiveMessageAsync(WorkerPipe.MaxHelloBytes, timeout.Token);
                Assert.NotNull(first.Hello);
                // Auth is whatever the worker sent back; Secret keeps the sent value so tests can
                // compare the two.
                return new Worker(supervisor, process, pipe) { Hello = first.Hello!, Auth = first.Auth, Secret = secret };
            }

            /// <summary>
            /// 4UL &lt;&lt; 30 is 4,294,967,296 bytes, used both as the supervisor's limit and as
            /// the worker's --memory-limit.
            /// </summary>
            public const ulong MemoryLimit = 4UL << 30;

            /// <summary>
            /// null! is safe to rely on because the constructor is private and StartAsync, its only
            /// caller, always sets Hello.
            /// </summary>
            public Hello Hello { get; private init; } = null!;

            public string? Auth { get; private init; }

            public byte[] Secret { get; private init; } = [];

            public int Pid => process.Id;

            /// <summary>
            /// Each call gets a fresh 90-second timeout of its own.
            /// </summary>
            public async Task<WireMessage> ReceiveAsync()
            {
                using var timeout = new CancellationTokenSource(Within);
                return await pipe.ReceiveMessageAsync(WorkerPipe.MaxFrameBytes, timeout.Token);
            }

            public async Task<int> ExitCodeAsync()
            {
                using var timeout = new CancellationTokenSource(Within);
                await process.WaitForExitAsync(timeout.Token);
                return process.ExitCode;
            }

            /// <summary>
            /// The send may fail when the worker has already exited and closed the pipe, as in the
            /// warm-up failure test; those errors are ignored so cleanup still runs.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                // A shutdown ends the worker's loop and the process exits on its own.
                try { await pipe.SendMessageAsync(new WireMessage { Shutdown = true }); } catch (Exception e) when (e is IOException or ObjectDisposedException) { }
                // The process gets 30 seconds to exit after the shutdown. After that, Kill(true)
                // ends it together with its child processes.
                using (var exit = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                {
                    try { await process.WaitForExitAsync(exit.Token); }
                    catch (OperationCanceledException) { process.Kill(true); }
                }
                // The pipe, then the supervisor, then the process object are released only after
                // the process has exited or been killed.
                pipe.Dispose();
                supervisor.Dispose();
                process.Dispose();
            }

            /// <summary>The worker's own build output, beside the tests or in its part's bin folder.</summary>
            public static string Executable()
            {
                // The apphost has the .exe suffix only on Windows.
                var name = OperatingSystem.IsWindows() ? "Lornetec.Bind.Worker.exe" : "Lornetec.Bind.Worker";
                var beside = Path.Combine(AppContext.BaseDirectory, name);
                if (File.Exists(beside)) return beside;
                // Walks up from the test output folder. The first ancestor holding
                // 052_LornetecBindWorker/bin wins, and the newest matching file under it is taken
                // across all configurations; if that bin has none, First throws
                // InvalidOperationException.
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d is not null; d = d.Parent)
                {
                    var bin = Path.Combine(d.FullName, "052_LornetecBindWorker", "bin");
                    if (Directory.Exists(bin))
                        return Directory.GetFiles(bin, name, SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
                }
                // Reached only when no ancestor has the worker's bin folder and no copy sits
                // beside the tests.
                throw new FileNotFoundException("worker executable not found", name);
            }
        }
    }
}
