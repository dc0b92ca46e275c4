using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Text.Json;

namespace Lornetec.HttpListener.Common.SessionRouting;

/// <summary>Serves one service instance's sessions on a single caller-facing TCP port.</summary>
/// <remarks>
/// The caller connects to http://localhost:{Port}/{anything} and traffic is relayed to that
/// caller's session pipe. The port itself only accepts the connections and answers /ping.
/// </remarks>
[SupportedOSPlatform("windows")]
public sealed class SessionRoutingListener : IDisposable
{
	private static readonly ILog _log = LogManager.GetLogger(typeof(SessionRoutingListener));

	private readonly int _port;
	private readonly string _product;
	private readonly SessionPipeProxy _proxy;
	private WebApplication? _app;
	private bool _portInUseLogged;

	/// <summary>Whether the port this listener is configured for is in use by another process.</summary>
	public bool PortInUse { get; private set; }

	public SessionRoutingListener(
		int port,
		string product,
		Func<HttpContext, uint?>? callerSession = null,
		Func<uint, string>? pipeName = null,
		Func<System.IO.Pipes.PipeStream, uint?>? serverSession = null)
	{
		ArgumentOutOfRangeException.ThrowIfLessThan(port, 1, nameof(port));
		ArgumentOutOfRangeException.ThrowIfGreaterThan(port, 65535, nameof(port));

		_port = port;
		_product = product;
		_proxy = new SessionPipeProxy(
			callerSession: callerSession ?? CallerSession.FromTcpTable,
			pipeName: pipeName ?? (session => SessionPipe.Name(port, session)),
			serverSession: serverSession);
	}

	public int Port => _port;

	public HttpListenerServiceResponse Run()
	{
		// A second Run on a live listener is a no-op that reports running.
		if (_app != null)
		{
			return HttpListenerServiceResponse.CreateRunning();
		}

		PortInUse = false;
		string url = $"http://localhost:{_port}/";
		try
		{
			var builder = WebApplication.CreateSlimBuilder();
			builder.WebHost.UseUrls(url);
			builder.Logging.ClearProviders();
			var app = builder.Build();
			app.UseRequestLogging();
			app.Run(RouteAsync);
			// _app is set before StartAsync so a failed start still leaves an app for TearDown to
			// dispose.
			_app = app;
			app.StartAsync().GetAwaiter().GetResult();
			_log.Info($"{nameof(SessionRoutingListener)} for {_product} started on {url}.");
			return HttpListenerServiceResponse.CreateRunning();
		}
		catch (Exception ex) when (ex is AddressInUseException || ex.InnerException is AddressInUseException)
		{
			TearDown();
			PortInUse = true;
			// The warning is logged once per instance, so repeated retries from
			// RunWhenPortFreeAsync do not flood the log.
			if (!_portInUseLogged)
			{
				_log.Warn($"Port {_port} is in use, so the {_product} listener service did not start.");
			}
			_portInUseLogged = true;
			return HttpListenerServiceResponse.CreateError($"Port {_port} is already in use.");
		}
		catch (Exception ex)
		{
			TearDown();
			_log.Error("Unable to start the " + _product + " listener service.", ex);
			return HttpListenerServiceResponse.CreateError("Unable to start the " + _product + " listener service: " + ex.Message);
		}
	}

	/// <summary>
	/// Retries <see cref="Run"/> every <paramref name="retry"/> until the session routing port is
	/// <b>bound</b> - or <paramref name="stop"/> is cancelled, in which case it returns the latest
	/// response. This does no <c>/ping</c> liveness probing.
	/// </summary>
	public async Task<HttpListenerServiceResponse> RunWhenPortFreeAsync(TimeSpan retry, CancellationToken stop)
	{
		while (true)
		{
			var response = Run();
			// Only a busy port is retried; any other start failure is returned at once, since
			// waiting would not change it.
			if (response.Success || !PortInUse)
			{
				return response;
			}
			try
			{
				await Task.Delay(retry, stop).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				// Cancellation during the wait returns the last port-in-use response rather than
				// throwing.
				return response;
			}
		}
	}

	/// <summary>
	/// True iff a session routing listener is actively serving on <paramref name="port"/>: the
	/// service's <c>/ping</c> endpoint answers with a service whose product matches
	/// <paramref name="product"/>.
	/// </summary>
	public static bool IsServing(int port, string product, TimeSpan? timeout = null)
	{
		try
		{
			// The async probe runs on the thread pool and is waited on synchronously, so no caller
			// context is captured.
			return Task.Run(async () =>
			{
				using var http = new HttpClient { Timeout = timeout ?? TimeSpan.FromSeconds(1) };
				using var response = await http.GetAsync(new Uri($"http://localhost:{port}/ping")).ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
				{
					return false;
				}
				string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				using var json = JsonDocument.Parse(body);
				// Both host_type "service" and a matching product are required, so a listener for
				// a different product on the same port counts as not serving.
				return json.RootElement.ValueKind == JsonValueKind.Object
					&& json.RootElement.TryGetProperty("host_type", out var hostType)
					&& hostType.ValueKind == JsonValueKind.String
					&& hostType.GetString() == "service"
					&& json.RootElement.TryGetProperty("product", out var productElement)
					&& productElement.ValueKind == JsonValueKind.String
					&& productElement.GetString() == product;
			}).GetAwaiter().GetResult();
		}
		catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
		{
			return false;
		}
	}

	public void Dispose()
	{
		if (_app == null) return;
		var app = _app;
		// StopAsync runs before DisposeAsync so in-flight requests are given the chance to finish
		// before the host is released.
		Task.Run(async () =>
		{
			await app.StopAsync().ConfigureAwait(false);
			await app.DisposeAsync().ConfigureAwait(false);
		}).GetAwaiter().GetResult();
		_app = null;
	}

	private void TearDown()
	{
		var oldApp = _app;
		// _app is cleared before disposal so a later Run builds a fresh app even if disposal
		// throws.
		_app = null;

		if (oldApp != null)
		{
			Task.Run(() => oldApp.DisposeAsync().AsTask()).GetAwaiter().GetResult();
		}
	}

	private async Task RouteAsync(HttpContext context)
	{
		// The ping check accepts GET only and any casing of /ping; everything else, including
		// other methods on /ping, is relayed to the caller's session pipe.
		if (HttpMethods.IsGet(context.Request.Method)
			&& context.Request.Path.Equals("/ping", StringComparison.OrdinalIgnoreCase))
		{
			await context.Response.WriteAsJsonAsync(
				new { host_type = "service", product = _product },
				CancellationToken.None).ConfigureAwait(false);
			return;
		}

		await _proxy.InvokeAsync(context).ConfigureAwait(false);
	}
}
