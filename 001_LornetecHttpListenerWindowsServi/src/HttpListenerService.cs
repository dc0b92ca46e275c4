/*
 * Runs the HTTP listener as a Windows service. OnStart launches RunAsync on the thread pool, which
 * builds an AspNetCoreHost with a per-request pipe name provider and runs it. A failed or throwing
 * run sets ExitCode to 1 and stops the service. OnStop cancels the token and disposes whatever
 * host is held in _httpHost.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

using Lornetec.HttpListener.CompareTool;
using Lornetec.HttpListener.CompareTool.Config;

using log4net;

namespace Lornetec.HttpListener.WindowsService
{
    public class HttpListenerService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpListenerService));

        private readonly CancellationTokenSource _cancellationTokenSource = new();

        private AspNetCoreHost? _httpHost;

        private IContainer? components;

        public HttpListenerService()
        {
            InitializeComponent();
        }

        private async Task RunAsync()
        {
            try
            {
                var host = new AspNetCoreHost(new HttpListenerConfig(), new PerRequestPipeNameProvider());
                // The host is stored before Run so that OnStop can dispose it while Run is still
                // in progress.
                _httpHost = host;

                var response = await Task.Run(() => host.Run());

                if (!response.Success)
                {
                    Log.Error("HTTP host failed: " + response.ErrorMessage);
                    ExitCode = 1;
                    TryStop();
                }
            }
            catch (Exception e)
            {
                Log.Error("RunAsync exception", e);
                ExitCode = 1;
                TryStop();
            }
        }

        /// <summary>
        /// Errors from Stop are logged, not rethrown, because this runs inside the background task
        /// that OnStart starts, and nothing observes that task.
        /// </summary>
        private void TryStop()
        {
            try
            {
                Stop(); // Properly stops the service
            }
            catch (Exception e)
            {
                Log.Error("Failed to stop service cleanly", e);
            }
        }

        protected override void OnStart(string[] args)
        {
            Log.Info("Starting Lornetec HTTP Listener service ...");
            // The token only stops the task from starting if it is already cancelled. RunAsync
            // never reads it, so shutdown depends on OnStop disposing the host.
            Task.Run(RunAsync, _cancellationTokenSource.Token);
        }

        protected override void OnStop()
        {
            Log.Info("Stopping Lornetec HTTP Listener service ...");
            _cancellationTokenSource.Cancel();
            _httpHost?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "Lornetec.HttpListener";
            AutoLog = false;
        }
    }
}
