/*
 * Lets a second launch of the Windows shell hand a message to the instance already running, and
 * starts that instance's pipe servers, DMS sign-in and in-app HTTP listener. The client waits for
 * the gate's AppReady signal, then for the named server-ready event, and only then pushes the
 * message over the named pipe. MetaCleanPipeShellServer starts the DMS initializer before its pipe
 * server, and its handler also receives direct deliveries. SweeperServicePipeShellServer runs a
 * second pipe server from its own config. ShellHttpListenerHost probes the configured port and
 * starts its own listener only when nothing answers there, while NetDocsConfig reads per-region
 * credentials from app settings.
 */
using System;
using System.Configuration;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.NetDocuments.Models;
using Lornetec.HttpListener.Common;
using Lornetec.HttpListener.Sweeper;
using Lornetec.Platform.Sync;
using Lornetec.Sweeper.UI.Ipc;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Windows.Ipc
{
	// Source file: Ipc/MetaCleanPipeShellClient.cs
	[SupportedOSPlatform("windows")]
	internal sealed class MetaCleanPipeShellClient : IShellPipeClient
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MetaCleanPipeShellClient));
		/// <summary>
		/// The 10-second limit applies to the AppReady wait and again to the server-ready event
		/// wait, so one send can block for about 20 seconds before it gives up.
		/// </summary>
		private static readonly TimeSpan IpcReadyTimeout = TimeSpan.FromSeconds(10);
		private readonly ISingleInstanceGate _gate;

		public MetaCleanPipeShellClient(ISingleInstanceGate gate)
		{
			_gate = gate;
		}

		/// <summary>
		/// Returns false on a timeout, on a missing server, on a rejected reply or on any
		/// exception, so the caller only ever sees a bool; a dropped message is logged and is not
		/// queued or retried.
		/// </summary>
		public bool TrySendMessage(string message)
		{
			bool sent;
			try
			{
				if (!this._gate.AppReady.WaitOne(MetaCleanPipeShellClient.IpcReadyTimeout))
				{
					MetaCleanPipeShellClient.log.Warn(string.Format("[IPC] Running instance did not report ready within {0:0}s; dropping '{1}'.", MetaCleanPipeShellClient.IpcReadyTimeout.TotalSeconds, LinkRedaction.ForLog(message)));
					sent = false;
				}
				else if (!MetaCleanPipeShellClient.IsServerChannelAvailable(message))
				{
					sent = false;
				}
				else
				{
					// The pipe name comes from the same config instance and provider type that
					// MetaCleanPipeShellServer.Start uses, so both sides resolve the same pipe.
					MetaCleanPipeConfig instance = MetaCleanPipeConfig.Instance;
					string reply = new NamedPipeClient(new EnvironmentPipeNameProvider(instance), instance).PushMessage(message);
					// Only a reply that starts with the exact ordinal prefix "ERR:" counts as a
					// rejection; any other reply, including an empty one, counts as delivered.
					if (reply.StartsWith("ERR:", StringComparison.Ordinal))
					{
						MetaCleanPipeShellClient.log.Warn("[IPC] Running instance rejected '" + LinkRedaction.ForLog(message) + "': " + reply);
						sent = false;
					}
					else
					{
						sent = true;
					}
				}
			}
			catch (Exception exception)
			{
				// Connection or config failures end up here and become false, with the message
				// passed through LinkRedaction before it is logged.
				MetaCleanPipeShellClient.log.Error("[IPC] Failed to push '" + LinkRedaction.ForLog(message) + "' to the running instance: " + exception.Message, exception);
				sent = false;
			}
			return sent;
		}

		/// <summary>
		/// Checks in two stages: first that the named event exists at all, then that it becomes
		/// signalled within the timeout.
		/// </summary>
		private static bool IsServerChannelAvailable(string message)
		{
			EventWaitHandle eventWaitHandle;
			bool available;
			try
			{
				// OpenExisting throws WaitHandleCannotBeOpenedException when no event with this
				// name exists, which means the running instance never started a MetaClean pipe
				// server.
				eventWaitHandle = EventWaitHandle.OpenExisting(MetaCleanPipeConfig.Instance.ServerReadyEventName);
			}
			catch (WaitHandleCannotBeOpenedException)
			{
				MetaCleanPipeShellClient.log.Warn("[IPC] Running instance has no MetaClean pipe server; dropping '" + LinkRedaction.ForLog(message) + "'.");
				available = false;
				return available;
			}
			// The using block releases the opened handle on both the ready path and the timed-out
			// path.
			using (eventWaitHandle)
			{
				if (!eventWaitHandle.WaitOne(MetaCleanPipeShellClient.IpcReadyTimeout))
				{
					MetaCleanPipeShellClient.log.Warn(string.Format("[IPC] MetaClean pipe server not accepting connections within {0:0}s; dropping '{1}'.", MetaCleanPipeShellClient.IpcReadyTimeout.TotalSeconds, LinkRedaction.ForLog(message)));
					available = false;
				}
				else
				{
					available = true;
				}
			}
			return available;
		}
	}

	// Source file: Ipc/MetaCleanPipeShellServer.cs
	[SupportedOSPlatform("windows")]
	internal sealed class MetaCleanPipeShellServer : IShellPipeServer, IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MetaCleanPipeShellServer));
		private readonly IIpcMessageHandler _handler;
		private readonly ShellDmsStartupInitializer _dmsStartup;
		/// <summary>
		/// Null until Start succeeds. Dispose sets it back to null, so a later Start builds a new
		/// server.
		/// </summary>
		private MetaCleanIpcServerManager _server;

		public MetaCleanPipeShellServer(
			IIpcMessageHandler handler,
			ShellDmsStartupInitializer dmsStartup)
		{
			_handler = handler;
			_dmsStartup = dmsStartup;
		}

		public void Start()
		{
			bool alreadyRunning;
			alreadyRunning = _server != null;
			if (alreadyRunning)
			{
				MetaCleanPipeShellServer.log.Info("[IPC] MetaClean pipe server already running; skipping start");
			}
			else
			{
				// DMS initialization starts before the pipe begins listening. The initializer
				// keeps its own started flag, so a Start after Dispose does not run it again.
				_dmsStartup.Start();
				MetaCleanPipeConfig instance = MetaCleanPipeConfig.Instance;
				var provider = new EnvironmentPipeNameProvider(instance);
				var manager = new MetaCleanIpcServerManager(new NamedPipeServer(_handler, provider, instance));
				manager.RunServer();
				_server = manager;
				MetaCleanPipeShellServer.log.Info("[IPC] MetaClean pipe server listening on '" + provider.GetPipeName() + "'");
			}
		}

		/// <summary>
		/// Skips the pipe and gives the message straight to the same handler the pipe server uses,
		/// returning the handler's task.
		/// </summary>
		public Task Deliver(string message) => _handler.HandleMessage(message);

		public void Dispose()
		{
			try
			{
				// With no server this does nothing; a failed dispose is only logged, and _server
				// is cleared either way.
				MetaCleanIpcServerManager server = _server;
				server?.Dispose();
			}
			catch (Exception exception)
			{
				MetaCleanPipeShellServer.log.Warn("[IPC] Failed to dispose MetaClean pipe server", exception);
			}
			_server = null;
		}
	}

	// Source file: Ipc/ShellDmsStartupInitializer.cs
	[SupportedOSPlatform("windows")]
	internal sealed class ShellDmsStartupInitializer
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ShellDmsStartupInitializer));
		private readonly IDmsReadyGate _gate;
		private readonly IImanageService _imanage;
		private readonly INetDocsSession _netdocs;
		/// <summary>
		/// Set on the first Start; every later call returns at once, so each DMS is initialized at
		/// most once per instance.
		/// </summary>
		private bool _started;

		public ShellDmsStartupInitializer(
			IDmsReadyGate gate,
			IImanageService imanage,
			INetDocsSession netdocs)
		{
			_gate = gate;
			_imanage = imanage;
			_netdocs = netdocs;
		}

		public void Start()
		{
			bool alreadyStarted;
			alreadyStarted = this._started;
			if (alreadyStarted)
			{
				return;
			}
			this._started = true;
			this.StartImanageInitialization();
			this.StartNetDocsInitialization();
		}

		private void StartImanageInitialization()
		{
			bool skip;
			// iManage needs both Enabled and AutoLoginEnabled to be true; if either is false, the
			// reason is logged and no connect is attempted.
			skip = !SweeperImanageSettings.Enabled.Value;
			if (skip)
			{
				ShellDmsStartupInitializer.Log.Info("[DMS init] iManage disabled by policy; skipping init.");
			}
			else
			{
				skip = !SweeperImanageSettings.AutoLoginEnabled.Value;
				if (skip)
				{
					ShellDmsStartupInitializer.Log.Info("[DMS init] iManage auto-login disabled by policy; skipping silent connect.");
				}
				else
				{
					// Hands the gate a factory that returns the background task, tagged with its
					// CleanSource.
					this._gate.Begin(CleanSource.Imanage, InitializeImanageOnBackgroundThread);
				}
			}
		}

		private void StartNetDocsInitialization()
		{
			bool disabled;
			// When the Enabled setting is read-only, its value decides. Otherwise the install
			// check decides: if ndOffice is not installed, init is skipped, and if the setting is
			// read-only and true, init runs whether or not ndOffice is installed.
			if (SweeperNetDocsSettings.Enabled.IsReadOnly ? SweeperNetDocsSettings.Enabled.Value : NetDocsService.IsNetDocInstalled())
				disabled = false;
			else
				disabled = true;
			if (disabled)
			{
				ShellDmsStartupInitializer.Log.Info("[DMS init] NetDocs disabled by policy or ndOffice not installed; skipping init.");
			}
			else
			{
				this._gate.Begin(CleanSource.NetDocs, InitializeNetDocsOnBackgroundThread);
			}
		}

		/// <summary>
		/// Task.Run moves the connect onto a pool thread. The worker catches every exception, so
		/// its failures show up in the log, not as a faulted task.
		/// </summary>
		private Task InitializeImanageOnBackgroundThread()
		{
			ShellDmsStartupInitializer.Log.Info("[DMS init] starting iManage silent connect...");
			return Task.Run(ImanageSilentConnectWorker);
		}

		private void ImanageSilentConnectWorker()
		{
			try
			{
				object obj;
				ImanageFailure imanageFailure;
				// Only an ImanageFailure result is treated as failure; any other result, null
				// included, is logged as success.
				obj = this._imanage.TryConnectSilent(null);
				imanageFailure = (obj as ImanageFailure);
				if (imanageFailure != null)
				{
					ShellDmsStartupInitializer.Log.Warn("[DMS init] iManage silent connect: failed (" + imanageFailure.ErrorMessage + ").");
				}
				else
				{
					ShellDmsStartupInitializer.Log.Info("[DMS init] iManage silent connect: succeeded.");
				}
			}
			catch (Exception ex)
			{
				ShellDmsStartupInitializer.Log.Warn("[DMS init] iManage silent connect failed.", ex);
			}
		}

		private Task InitializeNetDocsOnBackgroundThread()
		{
			ShellDmsStartupInitializer.Log.Info("[DMS init] starting NetDocs silent refresh...");
			return Task.Run(NetDocsSilentRefreshWorker);
		}

		private void NetDocsSilentRefreshWorker()
		{
			try
			{
				// Initialize runs before Login. A Login that returns without throwing but leaves
				// AccessToken null or empty only produces a warning.
				this._netdocs.Initialize();
				this._netdocs.Login();
				if (!string.IsNullOrEmpty(this._netdocs.AccessToken))
				{
					ShellDmsStartupInitializer.Log.Info("[DMS init] NetDocs silent refresh complete; auth context ready.");
				}
				else
				{
					ShellDmsStartupInitializer.Log.Warn("[DMS init] NetDocs Login returned but AccessToken is empty.");
				}
			}
			catch (Exception ex)
			{
				ShellDmsStartupInitializer.Log.Warn("[DMS init] NetDocs Login failed.", ex);
			}
		}
	}

	// Source file: Ipc/SweeperServicePipeShellServer.cs
	[SupportedOSPlatform("windows")]
	internal sealed class SweeperServicePipeShellServer : IShellBackgroundService, IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(SweeperServicePipeShellServer));
		private readonly SweeperServiceIpcMessageHandler _handler;
		/// <summary>
		/// Follows the same start and dispose pattern as MetaCleanPipeShellServer but skips DMS
		/// init. Its pipe name is built from SweeperServicePipeConfig, the same config that
		/// ShellHttpListenerHost passes to SweeperListener.
		/// </summary>
		private MetaCleanIpcServerManager _server;

		public SweeperServicePipeShellServer(SweeperServiceIpcMessageHandler handler)
		{
			_handler = handler;
		}

		public void Start()
		{
			bool alreadyRunning;
			alreadyRunning = _server != null;
			if (alreadyRunning)
			{
				SweeperServicePipeShellServer.log.Info("[IPC-Svc] Sweeper service pipe server already running; skipping start");
			}
			else
			{
				SweeperServicePipeConfig instance = SweeperServicePipeConfig.Instance;
				var provider = new EnvironmentPipeNameProvider(instance);
				var manager = new MetaCleanIpcServerManager(new NamedPipeServer(_handler, provider, instance));
				manager.RunServer();
				_server = manager;
				SweeperServicePipeShellServer.log.Info("[IPC-Svc] Sweeper service pipe server listening on '" + provider.GetPipeName() + "'");
			}
		}

		public void Dispose()
		{
			try
			{
				MetaCleanIpcServerManager server = _server;
				server?.Dispose();
			}
			catch (Exception exception)
			{
				SweeperServicePipeShellServer.log.Warn("[IPC-Svc] Failed to dispose Sweeper service pipe server", exception);
			}
			_server = null;
		}
	}
}

namespace Lornetec.Sweeper.UI.Shell.Windows.Http
{
	// Source file: Http/ShellDesktopPortProvider.cs
	internal sealed class ShellDesktopPortProvider : IPortProvider
	{
		/// <summary>
		/// Returns the configured setting as it is, with no range check.
		/// </summary>
		public int ResolvePort() => ListenerSettings.HttpListenerPort.Value;
	}

	// Source file: Http/ShellHttpListenerHost.cs
	[SupportedOSPlatform("windows")]
	internal sealed class ShellHttpListenerHost : IShellBackgroundService, IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ShellHttpListenerHost));
		private readonly IPortProvider portProvider;
		private readonly IImanageEndpointProvider imanageEndpointProvider;
		private readonly IDmsUploadTargetsProvider dmsUploadTargetsProvider;
		/// <summary>
		/// Locks listener and disposed together, because Dispose and the background RunListener can
		/// run at the same time.
		/// </summary>
		private readonly object gate;
		private SweeperListener? listener;
		private bool disposed;

		public ShellHttpListenerHost(
			IPortProvider portProvider,
			IImanageEndpointProvider imanageEndpointProvider,
			IDmsUploadTargetsProvider dmsUploadTargetsProvider)
		{
			gate = new object();
			this.portProvider = portProvider;
			this.imanageEndpointProvider = imanageEndpointProvider;
			this.dmsUploadTargetsProvider = dmsUploadTargetsProvider;
		}

		public void Start()
		{
			// Returns at once. The probe and startup run on a pool thread whose task is discarded,
			// so failures appear only in the log.
			_ = Task.Run(RunListener);
		}

		public void Dispose()
		{
			SweeperListener? localListener;
			lock (gate)
			{
				// Setting disposed under the lock makes RunListener throw away any listener that
				// finishes starting after this point, instead of storing it.
				disposed = true;
				localListener = listener;
				listener = null;
			}

			try
			{
				localListener?.Dispose();
			}
			catch (Exception ex)
			{
				log.Warn("[HTTP] Failed to dispose in-app HTTP listener", ex);
			}
		}

		private void RunListener()
		{
			try
			{
				if (!ListenerSettings.UseInAppHttpListener.Value)
				{
					log.Info("[HTTP] In-app HTTP listener disabled by configuration.");
					return;
				}

				int port = portProvider.ResolvePort();
				// Example: a 200 reply whose body contains "service" (with the quotes) gives
				// ServiceGuard, and no listener starts. A 200 reply with any other body gives
				// DesktopInstance. A non-success status or no answer gives Free, and the listener
				// starts.
				switch (DetectPortOccupancy(port))
				{
					case PortOccupancy.ServiceGuard:
						log.Info($"[HTTP] Windows Service HTTP listener detected on port {port}. Desktop will not start its own listener.");
						break;
					case PortOccupancy.DesktopInstance:
						log.Warn($"[HTTP] Another desktop instance is already listening on port {port}. " +
							"Multi-user support requires the ZaldeRex Windows Service.");
						break;
					default:
						var candidate = new SweeperListener(
							portProvider,
							new EnvironmentPipeNameProvider(SweeperServicePipeConfig.Instance),
							imanageEndpointProvider,
							dmsUploadTargetsProvider: dmsUploadTargetsProvider);
						HttpListenerServiceResponse response = candidate.Run();
						// On a failed Run the candidate is disposed and listener stays null.
						if (!response.Success)
						{
							log.Error($"[HTTP] Failed to start in-app HTTP listener: {response.ErrorMessage}");
							candidate.Dispose();
							break;
						}

						// Run happens outside the lock, so this check catches a Dispose that ran
						// while the listener was starting.
						var discard = false;
						lock (gate)
						{
							if (disposed)
								discard = true;
							else
								listener = candidate;
						}

						if (discard) candidate.Dispose();
						break;
				}
			}
			catch (Exception ex)
			{
				log.Error("[HTTP] Exception while starting in-app HTTP listener", ex);
			}
		}

		/// <summary>
		/// Blocks the calling pool thread on .Result for up to the 1-second timeout.
		/// </summary>
		private static PortOccupancy DetectPortOccupancy(int port)
		{
			try
			{
				using var client = new System.Net.Http.HttpClient();
				client.Timeout = TimeSpan.FromSeconds(1);
				// A timeout, a refused connection or any other exception falls through to the
				// catch and is reported as Free.
				var result = client.GetAsync($"http://localhost:{port}/ping").Result;
				if (!result.IsSuccessStatusCode)
				{
					return PortOccupancy.Free;
				}

				// A plain substring test on the body, not a JSON parse; any body containing the
				// quoted token counts as the service.
				return result.Content.ReadAsStringAsync().Result.Contains("\"service\"")
					? PortOccupancy.ServiceGuard
					: PortOccupancy.DesktopInstance;
			}
			catch
			{
				return PortOccupancy.Free;
			}
		}

		/// <summary>
		/// Free covers both an unused port and a probe that failed for any reason.
		/// </summary>
		private enum PortOccupancy
		{
			Free,
			ServiceGuard,
			DesktopInstance
		}
	}
}

namespace Lornetec.Sweeper.UI.Shell.Windows.Dms
{
	// Source file: Dms/NetDocsConfig.cs
	internal sealed class NetDocsConfig : INetDocsConfig
	{
		/// <summary>
		/// The key is "NetDocs" + the enum member name + "ClientSecret"; for example, a member
		/// named Abc gives "NetDocsAbcClientSecret". A missing key returns an empty string, not
		/// null.
		/// </summary>
		public string GetClientSecret(NetDocumentApiRegionCode region)
		{
			var key = GetClientSecretKey(GetRegionKey(region));
			return ConfigurationManager.AppSettings[key] ?? string.Empty;
		}

		/// <summary>
		/// Same key scheme with the "ClientId" suffix; a missing key returns an empty string.
		/// </summary>
		public string GetClientId(NetDocumentApiRegionCode region)
		{
			var key = GetClientIdKey(GetRegionKey(region));
			return ConfigurationManager.AppSettings[key] ?? string.Empty;
		}

		private static string GetClientIdKey(string regionKey)
		{
			return regionKey + "ClientId";
		}

		private static string GetClientSecretKey(string regionKey)
		{
			return regionKey + "ClientSecret";
		}

		private static string GetRegionKey(NetDocumentApiRegionCode region)
		{
			// For a numeric value with no named member, ToString gives the digits, so 7 yields
			// "NetDocs7".
			var regionAsString = region.ToString();
			return $"NetDocs{regionAsString}";
		}
	}

	// Source file: Dms/NetDocsSaveCallResult.cs
	internal readonly record struct NetDocsSaveCallResult(
		NetDocsSaveCallOutcome Outcome,
		string? EchoPath,
		Exception? Error);
}
