/*
 * Hosts a web page in an Avalonia window and gathers the messages the page posts back. A script
 * injected into the main frame listens for window messages from one trusted origin and forwards
 * them as JSON, through a registered JavaScript object, to OnBridgeMessage. OnBridgeMessage offers
 * each message to the policy; accepted results build up under a lock, and a terminal message or
 * the timeout closes the window. Closing calls Dispose, which completes the Completion task with a
 * copy of the results gathered so far; a flag makes repeat calls do nothing.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Lornetec.Dms.Avalonia.Dialogs;
using Lornetec.Dms.Imanage.Tools;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebViewControl;

namespace Lornetec.Dms.Avalonia.Imanage;

internal sealed class ImanageDialogWindow : Window, IDmsDialogWindow, IDisposable
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageDialogWindow));

	private readonly DialogMessagePolicy _policy;

	private readonly WebView _webView;

	/// <summary>
	/// Written by OnBridgeMessage and copied by Dispose, both under _resultsLock.
	/// </summary>
	private readonly List<JObject> _results = new List<JObject>();

	private readonly object _resultsLock = new object();

	private readonly System.Threading.CancellationTokenSource _timeoutSource;

	/// <summary>
	/// RunContinuationsAsynchronously stops awaiting code from running inline inside Dispose when
	/// the result is set.
	/// </summary>
	private readonly System.Threading.Tasks.TaskCompletionSource<IReadOnlyList<JObject>> _completion = new System.Threading.Tasks.TaskCompletionSource<IReadOnlyList<JObject>>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);

	private readonly string _injectionScript;

	/// <summary>
	/// Set only by Dispose, so a RequestClose that arrives after disposal skips Close.
	/// </summary>
	private bool _closeRequested;

	private bool _disposed;

	private bool _timedOut;

	public System.Threading.Tasks.Task<IReadOnlyList<JObject>> Completion => _completion.Task;

	public bool TimedOut
	{
		get
		{
			return _timedOut;
		}
		private set
		{
			_timedOut = value;
		}
	}

	internal static string BuildBridgeInjectionScript(Uri trustedOrigin)
	{
		string value = JsonConvert.SerializeObject(trustedOrigin.GetLeftPart(UriPartial.Authority));
		// Interpolation turns the doubled braces in {{DIALOG_BRIDGE}} into {DIALOG_BRIDGE}, which
		// Replace then swaps for the registered object name; string data that fails JSON.parse is
		// forwarded as postmessage_raw, cut to 2000 characters.
		return $"(function () {{\r\n  if (window.__lornetecBridgeInstalled) return;\r\n  var TRUSTED_ORIGIN = {value};\r\n  if (location.origin !== TRUSTED_ORIGIN) return;\r\n  window.__lornetecBridgeInstalled = true;\r\n\r\n  function post(payload) {{\r\n    try {{\r\n      var bridge = window.{{DIALOG_BRIDGE}};\r\n      if (bridge && typeof bridge.post === 'function') bridge.post(JSON.stringify(payload));\r\n    }} catch (e) {{ }}\r\n  }}\r\n\r\n  function forward(data, origin) {{\r\n    try {{\r\n      var msg = (typeof data === 'string') ? JSON.parse(data) : data;\r\n      post({{ _type: 'postmessage', type: msg && msg.type, origin: origin || location.origin, data: msg }});\r\n    }} catch (e) {{\r\n      post({{ _type: 'postmessage_raw', data: String(data).substring(0, 2000), origin: origin || location.origin }});\r\n    }}\r\n  }}\r\n\r\n  window.addEventListener('message', function (e) {{\r\n    if (e.origin !== TRUSTED_ORIGIN) return;\r\n    forward(e.data, e.origin);\r\n  }});\r\n}})();".Replace("{DIALOG_BRIDGE}", "lornetecDialogBridge");
	}

	public ImanageDialogWindow(Uri url, string title, DialogMessagePolicy policy, TimeSpan timeout, IDmsDialogBrowserSetup browserSetup)
	{
		_policy = policy;
		// Built once here and run again each time a main-frame script context is created.
		_injectionScript = BuildBridgeInjectionScript(policy.TrustedOrigin);
		_webView = new WebView();
		_webView.DisableBuiltinContextMenus = true;
		// The countdown starts at construction, not when the window is shown.
		_timeoutSource = new System.Threading.CancellationTokenSource(timeout);
		// If any setup step throws, Dispose detaches handlers and frees the token source and
		// WebView, which also completes Completion with the results list, before the exception is
		// rethrown.
		try
		{
			base.Title = title;
			Width = 1100.0;
			Height = 800.0;
			base.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			base.ShowInTaskbar = true;
			base.Content = _webView;
			browserSetup.Apply(_webView, this);
			_webView.RegisterJavascriptObject("lornetecDialogBridge", new DialogBridge(OnBridgeMessage));
			_webView.JavascriptContextCreated += OnJavascriptContextCreated;
			_webView.LoadFailed += OnLoadFailed;
			_webView.ResourceLoadFailed += OnResourceLoadFailed;
			base.KeyDown += OnWindowKeyDown;
			// This callback may run off the UI thread; RequestClose marshals the close onto it.
			_timeoutSource.Token.Register(delegate
			{
				Log.Warn($"iManage dialog timed out after {timeout}; closing.");
				TimedOut = true;
				RequestClose();
			});
			// Navigation starts last, so the bridge and handlers are in place before the page
			// loads.
			_webView.Address = url.AbsoluteUri;
		}
		catch
		{
			Dispose();
			throw;
		}
	}

	private void OnJavascriptContextCreated(string frameName)
	{
		// Only a context with an empty frame name gets the script; named frames are skipped.
		if (!string.IsNullOrEmpty(frameName))
		{
			return;
		}
		_webView.ExecuteScript(_injectionScript);
	}

	private void OnLoadFailed(string loadUrl, int errorCode, string status)
	{
		Log.Warn($"iManage dialog load failed url={ImanageDialogUrl.PathOnly(loadUrl)} errorCode={errorCode}");
	}

	private void OnResourceLoadFailed(string resourceUrl)
	{
		Log.Debug("iManage dialog resource load failed: " + ImanageDialogUrl.PathOnly(resourceUrl));
	}

	private void OnWindowKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != global::Avalonia.Input.Key.F12)
		{
			return;
		}
		_webView.ShowDeveloperTools();
		e.Handled = true;
	}

	private void OnBridgeMessage(string payload)
	{
		try
		{
			if (string.IsNullOrEmpty(payload))
			{
				return;
			}
			JObject jObject = JObject.Parse(payload);
			// Raw messages are only logged and never reach the policy.
			if (jObject["_type"]?.Value<string>() == "postmessage_raw")
			{
				Log.Info("iManage dialog raw message: " + TruncateForLog(jObject["data"]?.Value<string>(), 2000));
				return;
			}
			LogDialogMessage(jObject);
			// A rejected message is ignored; an accepted one may still carry a null result and
			// only end the dialog.
			if (!_policy.TryAccept(jObject, out JObject result, out var terminal))
			{
				return;
			}
			if (result != null)
			{
				lock (_resultsLock)
				{
					_results.Add(result);
				}
			}
			if (terminal)
			{
				if (result == null)
				{
					Log.Warn("iManage dialog closed without a result.");
				}
				RequestClose();
			}
		}
		catch (Exception ex)
		{
			Log.Warn("iManage dialog message rejected.", ex);
		}
	}

	private void RequestClose()
	{
		// Close has to run on the UI thread, so it is posted there.
		InvokeOnUiThreadSafe(delegate
		{
			if (!_closeRequested)
			{
				Close();
			}
		}, "Closing the iManage dialog failed.");
	}

	private static void InvokeOnUiThreadSafe(Action action, string description)
	{
		try
		{
			Dispatcher.UIThread.Post(delegate
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Log.Warn(description, ex);
				}
			});
		}
		catch (Exception ex)
		{
			// Covers Post itself failing; errors from the action are caught inside the posted
			// delegate.
			Log.Warn(description, ex);
		}
	}

	protected override void OnClosed(EventArgs e)
	{
		// Closing the window by any means resolves Completion.
		Dispose();
		base.OnClosed(e);
	}

	public void Dispose()
	{
		if (_disposed)
		{
			return;
		}
		_disposed = true;
		_closeRequested = true;
		base.KeyDown -= OnWindowKeyDown;
		_webView.JavascriptContextCreated -= OnJavascriptContextCreated;
		_webView.LoadFailed -= OnLoadFailed;
		_webView.ResourceLoadFailed -= OnResourceLoadFailed;
		_timeoutSource.Dispose();
		IReadOnlyList<JObject> value;
		lock (_resultsLock)
		{
			value = _results.ToArray();
		}
		// TrySetResult makes a second completion attempt harmless.
		_completion.TrySetResult(value);
		// The WebView is disposed later, on the UI thread.
		InvokeOnUiThreadSafe(delegate
		{
			_webView.Dispose();
		}, "Disposing the iManage dialog WebView failed.");
		GC.SuppressFinalize(this);
	}

	private static void LogDialogMessage(JObject message)
	{
		JObject data = message["data"] as JObject;
		// Prefers data.type and falls back to the top-level type field.
		string type = data?["type"]?.Value<string>() ?? message["type"]?.Value<string>();
		string value = message["data"]?.ToString();
		Log.Info("iManage dialog message type=\"" + type + "\"" + (string.IsNullOrEmpty(value) ? "" : " data=" + TruncateForLog(value, 500)));
	}

	private static string TruncateForLog(string value, int max)
	{
		if (string.IsNullOrEmpty(value))
		{
			return "";
		}
		if (value.Length <= max)
		{
			return value;
		}
		// With max 500, a 600-character value logs as its first 500 characters plus "…".
		return string.Concat(value.AsSpan(0, max), "…");
	}
}
