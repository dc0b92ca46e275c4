using Orleans;
using Orleans.Configuration;
using Orleans.Hosting;
using Orleans.Runtime;
using Lornetec.CompareRunner.Grains;
using Microsoft.Extensions.Hosting;
using System.Net;
using System;
using log4net;
using System.IO.Pipes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Reflection;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Lornetec.Ioc;
using Lornetec.CompareRunner.Grains.Contracts;
using System.Security.Cryptography;

namespace Lornetec.CompareRunner
{
    internal static class OrleansSiloDefaults
    {
        public const string ClusterId = "lornetec-desktop";
        public const string ServiceId = "ElraVan";

        // Headroom added over the per-comparison timeout for Orleans' response timeout.
        public static readonly TimeSpan ResponseTimeoutGrace = TimeSpan.FromSeconds(30);

        // Long enough to exceed any plausible debugging session, so a stop at a breakpoint can't
        // trip the response or turn-warning timers.
        public static readonly TimeSpan ResponseTimeoutWithDebugger = TimeSpan.FromHours(24);

        // How often the client refreshes its grain type map.
        internal static readonly TimeSpan TypeMapRefreshInterval = TimeSpan.FromSeconds(1);

        // Required length of the shared connection secret, in bytes.
        internal const int SharedSecretLength = 32;

        /// <summary>
        /// Settings shared by primary and worker silos; ClusterId and ServiceId must match the
        /// client's values or the client cannot join.
        /// </summary>
        public static ISiloBuilder ApplyLornetecDefaults(this ISiloBuilder silo, TimeSpan comparisonTimeout)
        {
            silo.Configure<ClusterOptions>(o =>
            {
                o.ClusterId = ClusterId;
                o.ServiceId = ServiceId;
            });
            silo.Configure<SiloMessagingOptions>(o =>
            {
                // Keep the Orleans response timeout above the comparison deadline.
                o.ResponseTimeout = ResponseTimeoutFor(comparisonTimeout);
                o.ResponseTimeoutWithDebugger = ResponseTimeoutWithDebugger;
            });
            silo.Configure<SchedulingOptions>(o =>
            {
                // Raise the long-turn and delay warning thresholds to the debugger timeout.
                o.TurnWarningLengthThreshold = ResponseTimeoutWithDebugger;
                o.DelayWarningThreshold = ResponseTimeoutWithDebugger;
            });
            silo.Configure<ClusterMembershipOptions>(o =>
            {
                // Roughly 10s per probe and 7 missed probes before a silo is suspected, so a
                // stalled worker is tolerated for about a minute.
                o.ProbeTimeout = TimeSpan.FromSeconds(10);
                o.NumMissedProbesLimit = 7;
            });
            // Orleans carries exceptions of the Microsoft, System and Azure namespaces only; the project's own (058's
            // serializable types) and the container's (a request handler that cannot be built) cross to the caller too.
            silo.Services.Configure<Orleans.Serialization.ExceptionSerializationOptions>(o => o.SupportedNamespacePrefixes.UnionWith(new[] { "Lornetec", "Autofac" }));
            return silo;
        }

        /// <summary>
        /// Validates the secret before any configuration, so a wrong-length secret fails at host
        /// build rather than on first connection.
        /// </summary>
        public static ISiloBuilder ApplyLornetecDefaults(this ISiloBuilder silo, TimeSpan comparisonTimeout, byte[] sharedSecret)
        {
            ValidateSharedSecret(sharedSecret);
            silo.ApplyLornetecDefaults(comparisonTimeout);
            silo.Configure<SiloConnectionOptions>(options =>
            {
                // Silo and gateway connections authenticate both ends with the
                // parent-supplied secret.
                options.ConfigureSiloInboundConnection(cb => cb.UseSharedSecretAuth(sharedSecret, ConnectionRole.Server));
                options.ConfigureSiloOutboundConnection(cb => cb.UseSharedSecretAuth(sharedSecret, ConnectionRole.Client));
                options.ConfigureGatewayInboundConnection(cb => cb.UseSharedSecretAuth(sharedSecret, ConnectionRole.Server));
            });
            return silo;
        }

        public static ISiloBuilder ConfigurePrimarySilo(this ISiloBuilder silo, int siloPort, int gatewayPort, TimeSpan comparisonTimeout, byte[] sharedSecret)
        {
            // The primary names itself as the primary endpoint; workers point at its silo port
            // instead.
            silo.UseLocalhostClustering(
                siloPort: siloPort,
                gatewayPort: gatewayPort,
                primarySiloEndpoint: new IPEndPoint(IPAddress.Loopback, siloPort));
            silo.ApplyLornetecDefaults(comparisonTimeout, sharedSecret);
            // Worker grains live in the child processes; keep them from being registered here.
            return silo.RemoveGrainClasses<WorkerGrainAttribute>();
        }

        public static ISiloBuilder ConfigureWorkerSilo(this ISiloBuilder silo, int siloPort, int primarySiloPort, TimeSpan comparisonTimeout, byte[] sharedSecret)
        {
            // Gateway port 0: workers accept no client connections, and clients reach only the
            // primary's gateway.
            silo.UseLocalhostClustering(
                siloPort: siloPort,
                gatewayPort: 0,
                primarySiloEndpoint: new IPEndPoint(IPAddress.Loopback, primarySiloPort));
            silo.ApplyLornetecDefaults(comparisonTimeout, sharedSecret);
            // Mirror of the primary: primary-only grains stay off workers, so each grain kind has
            // a single home.
            silo.RemoveGrainClasses<PrimaryGrainAttribute>();
            silo.Services.AddSingleton<IRequestRouter, RequestRouter>();
            return silo;
        }

        // Removes grain classes marked with TAttribute from the grain type options, via
        // PostConfigure so it applies after Orleans' own configuration.
        public static ISiloBuilder RemoveGrainClasses<TAttribute>(this ISiloBuilder silo)
            where TAttribute : Attribute
        {
            silo.Services.PostConfigure<GrainTypeOptions>(opts =>
                opts.Classes.RemoveWhere(t => t.GetCustomAttribute<TAttribute>() != null));
            return silo;
        }

        internal static byte[] GenerateSharedSecret()
        {
            // 32 bytes from the cryptographic RNG, matching the length ValidateSharedSecret
            // requires.
            return RandomNumberGenerator.GetBytes(SharedSecretLength);
        }

        private static TimeSpan ResponseTimeoutFor(TimeSpan comparisonTimeout)
        {
            // Example: a 120s comparison timeout gives a 150s Orleans response timeout.
            return comparisonTimeout + ResponseTimeoutGrace;
        }

        private static void ValidateSharedSecret(byte[] sharedSecret)
        {
            // Applies to silo and client alike; a null secret would throw NullReferenceException
            // here.
            if (sharedSecret.Length != SharedSecretLength)
            {
                throw new ArgumentException($"Shared secret must be {SharedSecretLength} bytes, got {sharedSecret.Length}", nameof(sharedSecret));
            }
        }

        /// <summary>
        /// Configures an Orleans client connected to a primary silo running on the
        /// localhost gateway. Caller supplies the per-comparison timeout and the
        /// parent-spawned shared secret; they must match the silo's response
        /// timeout and connection authentication.
        /// </summary>
        public static IClientBuilder ApplyLornetecClientDefaults(this IClientBuilder client, int gatewayPort, TimeSpan comparisonTimeout, byte[] sharedSecret)
        {
            ValidateSharedSecret(sharedSecret);
            client.UseLocalhostClustering(gatewayPort, ServiceId, ClusterId);
            client.Configure<ClusterOptions>(o =>
            {
                o.ClusterId = ClusterId;
                o.ServiceId = ServiceId;
            });
            client.Configure<ClientMessagingOptions>(o =>
            {
                o.LocalAddress = IPAddress.Loopback;
                // Same formula as the silo, so client and silo time out together after a
                // comparison deadline.
                o.ResponseTimeout = ResponseTimeoutFor(comparisonTimeout);
                o.ResponseTimeoutWithDebugger = ResponseTimeoutWithDebugger;
            });
            client.Configure<TypeManagementOptions>(o =>
            {
                o.TypeMapRefreshInterval = TypeMapRefreshInterval;
            });
            client.Configure<Orleans.Configuration.ClientConnectionOptions>(options =>
            {
                // The client connects to the localhost gateway using the shared secret.
                options.ConfigureConnection(cb => cb.UseSharedSecretAuth(sharedSecret, ConnectionRole.Client));
            });
            return client;
        }
    }

    /// <summary>
    /// Drives the process side of one silo (primary or worker): connect the watchdog pipe,
    /// build the Orleans host, run until the watchdog stops it. Exit codes come from
    /// <see cref="OrleansChildExit"/>: 20 bootstrap, 21 host build, 22 host run.
    /// </summary>
    internal static class OrleansSiloProcess
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(OrleansSiloProcess));

        /// <summary>
        /// Runs the silo. <paramref name="configureSilo"/> receives the parent-
        /// supplied shared secret and is responsible for wiring it into the
        /// connection authentication layer.
        /// </summary>
        public static void Run(string role, string watchdogPipe, Action<ISiloBuilder, byte[]> configureSilo)
        {
            NamedPipeClientStream watchdogStream;
            byte[] sharedSecret;
            try
            {
                (watchdogStream, sharedSecret) = WatchdogPipeMonitor.ReceiveInitialPayloadAsync(watchdogPipe, 16 * 1024).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _log.Fatal($"{role} failed in phase=secret-receive: {ex.GetType().Name}: {ex.Message}", ex);
                // A failed secret receive reuses the bootstrap exit code, since nothing has been
                // built yet.
                Environment.Exit(OrleansChildExit.Bootstrap);
                return;
            }

            IHost host;
            try
            {
                var builder = Host.CreateApplicationBuilder();
                builder.Logging.ClearProviders();
                builder.Logging.AddProvider(new Log4NetLoggerProvider());
                // Only warnings and above reach log4net, which keeps Orleans' routine output out
                // of the logs.
                builder.Logging.SetMinimumLevel(LogLevel.Warning);
                builder.UseOrleans(silo => configureSilo(silo, sharedSecret));
                host = builder.Build();
            }
            catch (Exception ex)
            {
                // The pipe is released before exit; a dispose failure is ignored so it cannot hide
                // the build error.
                try { watchdogStream.Dispose(); } catch { }
                _log.Fatal($"{role} failed in phase=host-build: {ex.GetType().Name}: {ex.Message}", ex);
                Environment.Exit(OrleansChildExit.HostBuild);
                return;
            }

            try
            {
                // The watchdog is hooked up before Run so a stop request arriving during startup
                // still reaches the host.
                WatchdogPipeMonitor.WatchForShutdown(watchdogStream, host);
                host.Run();
            }
            catch (Exception ex)
            {
                _log.Fatal($"{role} failed in phase=host-run: {ex.GetType().Name}: {ex.Message}", ex);
                Environment.Exit(OrleansChildExit.HostRun);
            }
        }

        public static string RequireString(string[] args, string flag)
        {
            // Stops one short of the end, so a flag given as the last argument, with no value,
            // counts as missing. The first occurrence wins.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == flag) return args[i + 1];
            }
            throw new ArgumentException("Missing required flag: " + flag);
        }

        public static int RequireInt(string[] args, string flag)
            => int.Parse(RequireString(args, flag), System.Globalization.CultureInfo.InvariantCulture);
    }
}
