/*
 * Boots the primary silo process. It reads the ports, the comparison timeout and the watchdog pipe
 * name from flags. OrleansSiloProcess.Run then receives the shared secret and hosts a silo
 * configured as the cluster's primary with a client gateway. Unlike the worker entry point, it
 * loads no IoC container.
 */
using System;
using Microsoft.Extensions.Hosting;
using Orleans.Hosting;
using log4net;

namespace Lornetec.CompareRunner
{
    internal static class OrleansPrimaryEntryPoint
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(OrleansPrimaryEntryPoint));

        public static void Run(string[] args)
        {
            int siloPort;
            int gatewayPort;
            TimeSpan comparisonTimeout;
            string watchdogPipe;

            try
            {
                siloPort = OrleansSiloProcess.RequireInt(args, "--silo-port");
                gatewayPort = OrleansSiloProcess.RequireInt(args, "--gateway-port");
                comparisonTimeout = TimeSpan.FromMilliseconds(OrleansSiloProcess.RequireInt(args, "--comparison-timeout-ms"));
                watchdogPipe = OrleansSiloProcess.RequireString(args, "--watchdog-pipe");
            }
            catch (Exception ex)
            {
                // Without args the primary cannot build; no host exists to route through the
                // Orleans logger, log4net is the best we have. Exit code 20 = bootstrap.
                _log.Fatal("Orleans primary silo failed in phase=bootstrap: " + ex.GetType().Name + ": " + ex.Message, ex);
                // The return after Exit keeps the locals definitely assigned for the lambda below.
                Environment.Exit(OrleansChildExit.Bootstrap);
                return;
            }

            OrleansSiloProcess.Run("Orleans primary silo", watchdogPipe, (silo, sharedSecret) =>
            {
                _log.Info($"Orleans primary silo starting siloPort={siloPort} gatewayPort={gatewayPort}");
                // The silo's own port doubles as the primary endpoint that workers join, and
                // classes marked as worker grains are removed from this silo.
                silo.ConfigurePrimarySilo(siloPort, gatewayPort, comparisonTimeout, sharedSecret);
            });
        }
    }
}
