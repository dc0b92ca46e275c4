/*
 * Picks foreground or service mode from Environment.UserInteractive. In foreground mode it sets up
 * log4net console logging, at Debug with --verbose or -v and at Info otherwise. It then puts the
 * x64 native folder in front of PATH and starts an AspNetCoreHost with an environment-based pipe
 * name provider. It blocks until Ctrl+C and then disposes the host. In service mode it hands
 * control to ServiceBase.Run with HttpListenerService.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool;
using Lornetec.HttpListener.CompareTool.Config;

using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Lornetec.HttpListener.WindowsService
{
    internal static class Program
    {
        internal static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                // The flags match case-insensitively at any position in args, so -V or --Verbose
                // also turn on debug logging; any other argument is ignored.
                var verbose = Array.Exists(args, a => a.Equals("--verbose", StringComparison.OrdinalIgnoreCase) || a.Equals("-v", StringComparison.OrdinalIgnoreCase));
                RunConsole(verbose: verbose);
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] { new HttpListenerService() });
            }
        }

        private static void RunConsole(bool verbose)
        {
            ConfigureConsoleLogging(verbose: verbose);
            // This runs before the host is created, so any native library load that searches PATH
            // during startup already sees the x64 folder.
            AddNativeLibrariesToPath();

            var logger = LogManager.GetLogger(typeof(Program));
            AspNetCoreHost? host = null;
            try
            {
                var config = new HttpListenerConfig();
                // In the foreground the listener runs as the signed-in user, so requests go to that
                // user's pipe; finding each caller's session is the service's job.
                host = new AspNetCoreHost(config, new EnvironmentPipeNameProvider(NamedPipeServerConstants.Instance));
                var response = host.Run();
                if (!response.Success)
                {
                    logger.Error(response.ErrorMessage);
                    Environment.ExitCode = 1;
                    return;
                }

                var url = $"http://localhost:{config.CommunicationPort}/";
                Console.WriteLine($"Listening on {url}");
                Console.WriteLine("Press Ctrl+C to stop.");

                var exitEvent = new ManualResetEvent(false);
                Console.CancelKeyPress += (_, e) =>
                {
                    // Setting Cancel keeps Ctrl+C from ending the process, so WaitOne returns and
                    // the finally block disposes the host.
                    e.Cancel = true;
                    exitEvent.Set();
                };
                exitEvent.WaitOne();
            }
            catch (Exception ex)
            {
                logger.Error("Failed to start HTTP Listener", ex);
                Environment.ExitCode = 1;
            }
            finally
            {
                logger.Info("Shutting down...");
                // host is still null if the constructor threw, and the null-conditional then skips
                // disposal. The finally also runs after the early return when Run reports failure.
                host?.Dispose();
            }
        }

        private static void AddNativeLibrariesToPath()
        {
            var baseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var nativeDirectory = Path.Combine(baseDirectory, "x64");
            if (Directory.Exists(nativeDirectory))
            {
                var currentPath = Environment.GetEnvironmentVariable("PATH") ?? "";
                // The folder is prepended so it is searched before the existing PATH entries. The
                // change applies only to this process. With no PATH set, the result is the folder
                // plus a trailing separator.
                Environment.SetEnvironmentVariable("PATH", $"{nativeDirectory}{Path.PathSeparator}{currentPath}");
            }
        }

        private static void ConfigureConsoleLogging(bool verbose)
        {
            var level = verbose ? log4net.Core.Level.Debug : log4net.Core.Level.Info;

            var layout = new PatternLayout("%date{HH:mm:ss} %-5level %logger - %message%newline");
            layout.ActivateOptions();

            var consoleAppender = new ConsoleAppender
            {
                Layout = layout,
                Threshold = level
            };
            consoleAppender.ActivateOptions();

            var hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.AddAppender(consoleAppender);
            // The root level and the appender threshold both use the chosen level, so with Info,
            // Debug messages are dropped at the logger.
            hierarchy.Root.Level = level;
            hierarchy.Configured = true;
        }
    }
}
