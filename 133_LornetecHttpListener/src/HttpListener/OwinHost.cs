/*
 * Starts and stops a self-hosted OWIN web app on localhost at the configured port, returning
 * HttpListenerServiceResponse values instead of throwing. Run publishes the pipe name provider on
 * the startup type, keeps the handle returned by WebApp.Start and marks the host running. Stop and
 * Dispose release that handle, and a repeated Run while running returns Running without starting
 * again.
 */
using System;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Config;
using log4net;
using Microsoft.Owin.Hosting;


#nullable enable
namespace Lornetec.HttpListener.HttpListener
{
    public sealed class OwinHost : IDisposable
    {
        private readonly HttpListenerConfig _httpListenerConfig;
        private readonly IPipeNameProvider _pipeNameProvider;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        private string CommunicationPort => _httpListenerConfig.CommunicationPort;
        /// <summary>
        /// Handle from WebApp.Start; disposing it shuts the listener down, and null means there is
        /// nothing to stop.
        /// </summary>
        private IDisposable? _host;

        private bool _isRunning;

        public OwinHost(HttpListenerConfig httpListenerConfig, IPipeNameProvider pipeNameProvider)
        {
            _httpListenerConfig = httpListenerConfig;
            _pipeNameProvider = pipeNameProvider;
        }

        public void Dispose()
        {
            Stop();
        }

        public HttpListenerServiceResponse Run()
        {
            if (_isRunning)
            {
                return HttpListenerServiceResponse.Running();
            }

            try
            {
                // Assigned before WebApp.Start so the startup type can see it while the pipeline
                // is built; because it is static, every OwinHost shares it.
                HttpListenerStartup.PipeNameProviderInstance = _pipeNameProvider;
                var url = $"http://localhost:{CommunicationPort}/";

                Log.Info(@"OWIN host is starting...");
#pragma warning disable CA2000 // _host is explicitly disposed by the calling class.
                _host = WebApp.Start<HttpListenerStartup>(url);
#pragma warning restore CA2000
                // Set only after Start returns, so a failed start leaves the flag false and Run
                // can be tried again.
                _isRunning = true;
                Log.Info($" OWIN host has started on {url}.");

                return HttpListenerServiceResponse.Running();
            }
            catch (System.Net.HttpListenerException httpException) when (httpException.ErrorCode == 32)
            {
                // Error code 32 is reported as the port being in use; any other failure gets the
                // generic message below.
                string message =
                    $"Unable to start OWIN host as the specified port ({CommunicationPort}) is already in use.";
                Log.Error(message, httpException);
                return HttpListenerServiceResponse.Error($"{message} Please contact your system administrator.");
            }
            catch (Exception ex)
            {
                Log.Error(@"Exception occurred while starting the OWIN host.", ex);
                return HttpListenerServiceResponse.Error(@"Exception occurred while starting the OWIN host.");
            }
        }


        public void Stop()
        {
            // Makes Stop, and so Dispose, do nothing when the host was never started or is already
            // stopped.
            if (_host is null)
            {
                return;
            }
            try
            {
                Log.Info(@"Stopping OWIN host...");
                _host.Dispose();
                _host = null;
            }
            catch (Exception ex)
            {
                Log.Error(@"Exception while stopping the  OWIN host.", ex);
            }
            finally
            {
                // Cleared in finally so the flag resets even if disposing the handle throws.
                _isRunning = false;
                Log.Info(@" OWIN host has stopped.");
            }
        }
    }
}
