/*
 * Starts and stops the self-hosted web server for the listener on a localhost port taken from
 * configuration. Each started host is wired through HttpListenerStartup.Configuration with the
 * given pipe name provider. Run reports success or a user-facing error message instead of
 * throwing. Stop and Dispose shut the host down and clear its state, so the object can be run
 * again afterwards.
 */
using System;
using System.Reflection;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Common;
using Lornetec.HttpListener.CompareTool.Config;
using log4net;
using Microsoft.Owin.Hosting;

namespace Lornetec.HttpListener.CompareTool
{
    public sealed class OwinHost : IDisposable
    {
        private readonly HttpListenerConfig httpListenerConfig;
        private readonly IPipeNameProvider pipeNameProvider;
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the handle returned by WebApp.Start; disposing it closes the listener. It is null
        /// while no host is running.
        /// </summary>
        private IDisposable server = null;

        private bool isRunning = false;

        private string ServerUrl => this.httpListenerConfig.CommunicationPort;

        public OwinHost(
                HttpListenerConfig httpListenerConfig,
                IPipeNameProvider pipeNameProvider)
        {
            this.httpListenerConfig = httpListenerConfig;
            this.pipeNameProvider = pipeNameProvider;
        }

        public void Dispose()
        {
            // Stop returns at once when no host is held, so repeated Dispose calls do nothing
            // further.
            Stop();
        }

        public HttpListenerServiceResponse Run()
        {
            // A second Run while started returns the running response without trying to start
            // another host on the same port.
            if (this.isRunning)
            {
                return HttpListenerServiceResponse.CreateRunning();
            } // else

            try
            {
                var address = "http://localhost:" + this.ServerUrl + "/";

                logger.Info("OWIN host is starting...");
                // If Start throws, isRunning and server keep their previous values, so a later Run
                // tries again from scratch.
                this.server = WebApp.Start(
                    address,
                    app => HttpListenerStartup.Configuration(app, this.pipeNameProvider));
                this.isRunning = true;

                logger.Info($" OWIN host has started on {address}.");
                return HttpListenerServiceResponse.CreateRunning();
            }
            catch (System.Net.HttpListenerException ex) when (ex.ErrorCode == 32)  // Windows HTTP Port already taken
            {
                // Only this error gets a message naming the port. Everything else goes to the
                // generic handler below, which keeps exception details in the log only.
                var error = $"Unable to start OWIN host as the specified port ({ServerUrl}) is already in use.";
                logger.Error(error, ex);
                return HttpListenerServiceResponse.CreateError(error + " Please contact your system administrator.");
            }
            catch (Exception ex)
            {
                logger.Error("An unexpected error occurred while starting the OWIN host.", ex);
                return HttpListenerServiceResponse.CreateError("An unexpected error occurred while starting the OWIN host.");
            }
        }

        public void Stop()
        {
            if (this.server != null)
            {
                try
                {
                    logger.Info("Stopping OWIN host...");
                    this.server.Dispose();
                    this.server = null;
                }
                catch (Exception ex)
                {
                    logger.Error("Exception while stopping the  OWIN host.", ex);
                }
                finally
                {
                    // This is reset even if disposing failed, so isRunning never stays true after
                    // Stop has run with a host present.
                    this.isRunning = false;
                    logger.Info($" OWIN host has stopped.");
                }
            }
        }
    }
}
