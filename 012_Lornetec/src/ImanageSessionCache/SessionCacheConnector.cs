/*
 * Opens an iManage session for a configured server, either as a plain OAuth2 session or, when the
 * config asks for a persistent cache, as a cacheable session backed by a newly started
 * iwSessionCache process. Before starting that process, the cached path kills any iwSessionCache
 * whose command line carries this class's GUID argument, and it falls back to the standard path if
 * stopping or starting fails. Both paths check that the server is reachable before connecting.
 * Outcomes are returned as ImanageResponse values instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Lornetec.Culture;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using ImanageCachedSessions;
using ImanageSessions;
using ImanageStandardSessions;
using iManage.IWInterfaces;
using log4net;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetFramework.Extensions;
using iManage.Work.Tools.Host;

namespace ImanageSessionCache
{
    internal static class SessionCacheConnector
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string ProcessPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iwSessionCache.exe");
        /// <summary>
        /// The same GUID is passed on the cache process command line and to the cacheable session,
        /// tying the two together.
        /// </summary>
        private static readonly Guid SessionCacheIId = new Guid("B945E910-4857-44FE-BBB1-10E90DEEF399");
        /// <summary>
        /// StopExisting matches this text against each running process's command line to find
        /// instances started this way.
        /// </summary>
        private static string ProcessArguments => "/guid:" + SessionCacheIId;

        public static ImanageResponse<ImanageSession> GetSession(IImanageConfig config, string serverUrl)
        {
            if (config.UsePersistentSessionCache)
            {
                return BuildCachedSession(config, serverUrl);
            }
            else
            {
                return BuildStandardSession(config, serverUrl);
            }
        }

        private static ImanageResponse<ImanageSession> BuildStandardSession(IImanageConfig config, string serverUrl)
        {
            IWHostSession2 session = WHostFactory.CreateOAuth2Session(serverUrl, config.ClientId);
            if (!session.IsServerReachable)
            {
                return ImanageResponse.Failure<ImanageSession>(
                    $"Could not reach server, check ImanageServerURL ({serverUrl})");
            }
            if (!session.Connect())
            {
                return ImanageResponse.Failure<ImanageSession>(Messages.Error_CouldNotConnect);
            }
            return ImanageResponse.Success<ImanageSession>(new StandardSession(session));
        }

        private static ImanageResponse<ImanageSession> BuildCachedSession(IImanageConfig config, string serverUrl)
        {
            // The pattern both tests for success and binds the typed result; any failure,
            // including one from stopping an old process, leads to an uncached session instead of
            // an error.
            if (!(EnactSessionCacheLifecycle() is ImanageSuccess<Process> sessionCacheProcess))
            {
                Logger.Info("Could not start iwSessionCache, falling back to uncached session");
                return BuildStandardSession(config, serverUrl);
            }

            IWHostSession2 session = WHostFactory.CreateOAuth2CacheableSession(
                SessionCacheIId,
                serverUrl,
                config.ClientId
            );
            if (!session.IsServerReachable)
            {
                return ImanageResponse.Failure<ImanageSession>(
                    $"Could not reach server: check ImanageServerURL ({serverUrl})");
            }
            if (!session.Connect())
            {
                return ImanageResponse.Failure<ImanageSession>("Could not connect to iManage");
            }
            // The started process is passed to UseCacheSession together with the connected
            // session.
            return ImanageResponse.Success<ImanageSession>(new UseCacheSession(session, sessionCacheProcess.Result));
        }

        private static ImanageResponse<Process> EnactSessionCacheLifecycle()
        {
            // Old instances with the same GUID argument are stopped before a new one starts; if
            // stopping fails, no new process is launched.
            if (StopExisting() is ImanageFailure f)
            {
                return ImanageResponse.Failure<Process>(f.ErrorMessage);
            }

            if (!File.Exists(ProcessPath))
            {
                return ImanageResponse.Failure<Process>(
                    $"Unable to find iwSessionCache.exe, iManage Session Manager will not be started."
                );
            }
            try
            {
                Logger.Debug("Starting iwSessionCache process.");
                // A Win32Exception from Process.Start, for example when the file cannot be run,
                // becomes a failure below.
                return ImanageResponse.Success(Process.Start(ProcessPath, ProcessArguments));
            }
            catch (Win32Exception e)
            {
                Logger.Error("Unable to start IManage session manager.", e);
                return ImanageResponse.Failure<Process>("Unable to start IManage session manager.");
            }
        }

        private static ImanageResponse StopExisting()
        {
            try
            {
                // ToList fixes the set of matching processes before any of them is killed.
                foreach (Process proc in Process.GetProcessesByName("iwSessionCache")
                    .WhereNotNull()
                    .Where(proc => proc.GetCommandLine().Contains(ProcessArguments))
                    .ToList())
                {
                    proc.Kill();
                }
            }
            catch (Exception e) when (e is Win32Exception || e is InvalidOperationException || e is NotSupportedException) // Process.Kill can throw 
            {
                // An exception ends the loop, so any matches later in the list are left running
                // and the whole lifecycle reports failure.
                Logger.Warn("Cannot stop existing iwSessionCache", e);
                return ImanageResponse.Failure("Cannot stop existing iwSessionCache");
            }
            return ImanageResponse.Success();
        }
    }
}
