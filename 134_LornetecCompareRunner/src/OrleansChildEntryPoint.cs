/*
 * Boots a worker silo process. It parses its settings from command-line flags, loads and starts
 * the in-process IoC container, and warms its dependencies. It then hands off to
 * OrleansSiloProcess.Run, which receives the shared secret over the watchdog pipe and hosts the
 * silo. Any failure before the hand-off is logged and ends the process with the bootstrap exit
 * code; later phases exit with their own codes.
 */
using System;
using System.IO.Pipes;
using Lornetec.CompareRunner.Grains;
using Lornetec.CompareRunner.Grains.Contracts;
using Lornetec.Docx.Common;
using Lornetec.Ioc;
using Lornetec.Office.Word;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Orleans.Hosting;

namespace Lornetec.CompareRunner
{
    /// <summary>
    /// Entry point for child silo processes. Each child owns an in-proc
    /// <see cref="IocContainer"/> (bootstrapped by
    /// <see cref="Lornetec.CompareRunner.PDFCompare.CompareRunnerModule"/>) and a single Orleans
    /// silo.
    /// </summary>
    internal static class OrleansChildEntryPoint
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        public static void Run(string[] args)
        {
            // Starts at -1 so the fatal log can still name an instance when parsing fails at or
            // before the --silo-instance flag.
            int siloInstance = -1;
            int siloPort;
            int primarySiloPort;
            TimeSpan comparisonTimeout;
            string watchdogPipe;

            try
            {
                // Each flag must be followed by its value; a missing flag or a non-integer value
                // throws and lands in the bootstrap catch.
                siloInstance = OrleansSiloProcess.RequireInt(args, "--silo-instance");
                siloPort = OrleansSiloProcess.RequireInt(args, "--silo-port");
                primarySiloPort = OrleansSiloProcess.RequireInt(args, "--primary-silo-port");
                // The flag is in milliseconds: for example, 600000 gives a ten-minute comparison
                // timeout, to which the silo adds its 30-second response grace.
                comparisonTimeout = TimeSpan.FromMilliseconds(OrleansSiloProcess.RequireInt(args, "--comparison-timeout-ms"));
                // Enum.Parse is case-sensitive here and throws on a name outside
                // WordInteropInstancePolicy, which also counts as a bootstrap failure.
                var wordPolicy = new WordInteropPolicy
                {
                    InstancePolicy = Enum.Parse<WordInteropInstancePolicy>(OrleansSiloProcess.RequireString(args, "--word-policy"))
                };
                var docx2pdf = Enum.Parse<DocxToPdfConversionEngine>(OrleansSiloProcess.RequireString(args, "--docx2pdf"));
                watchdogPipe = OrleansSiloProcess.RequireString(args, "--watchdog-pipe");

                // The container must be loaded and started before warmup and before the silo
                // configuration below registers this same instance as a singleton.
                IocContainer.Instance.Load(new[]
                {
                    new Lornetec.CompareRunner.PDFCompare.CompareRunnerModule(wordPolicy, docx2pdf)
                });
                IocContainer.Instance.Start();
                RunnerWarmup.WarmupDependencies(IocContainer.Instance);
            }
            catch (Exception ex)
            {
                _log.Fatal($"Orleans child silo {siloInstance} failed in phase=bootstrap: {ex.GetType().Name}: {ex.Message}", ex);
                // The return is never reached after Environment.Exit, but it lets the compiler
                // treat the locals captured below as definitely assigned.
                Environment.Exit(OrleansChildExit.Bootstrap);
                return;
            }

            // The lambda runs during host build, after the secret arrives. The worker joins the
            // primary on primarySiloPort with authenticated connections and opens no gateway of
            // its own.
            OrleansSiloProcess.Run($"Orleans child silo {siloInstance}", watchdogPipe, (silo, sharedSecret) =>
            {
                _log.Info($"Orleans child silo {siloInstance} starting siloPort={siloPort} primarySiloPort={primarySiloPort}");
                silo.ConfigureWorkerSilo(siloPort, primarySiloPort, comparisonTimeout, sharedSecret);
                // The in-proc IoC container is shared as a singleton within the child silo.
                silo.Services.AddSingleton(IocContainer.Instance);
                // Route IRequestDispatcher resolution to the IoC-backed dispatcher.
                silo.Services.AddSingleton<IRequestDispatcher, Lornetec.CompareRunner.PDFCompare.IocRequestDispatcher>();
            });
        }
    }
}
