using System;
using Lornetec.WebFrame.Abstractions.Settings;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Read-only data point on the settings page — the value is computed on demand
/// rather than read from persistent storage.
/// </summary>
/// <remarks>
/// SetValueFromJson is a no-op: the value cannot be changed from the settings page.
/// </remarks>
public class ReadOnlySetting : ISetting {
	/// <summary>
	/// The delegate is invoked on every GetValue call, so the page always shows the current
	/// computed value instead of a cached one.
	/// </summary>
	private readonly Func<object> getValue;

	public string StateKey { get; }

	/// <remarks>
	/// CommandKey is empty because the setting is a pure data point — there is no
	/// executable setter for it.
	/// </remarks>
	public string CommandKey => "";

	public ReadOnlySetting(string stateKey, Func<object> getValue) {
		StateKey = stateKey;
		this.getValue = getValue;
	}

	public object GetValue() => getValue();

	/// <summary>
	/// Ignoring input here keeps the value under the control of the getter alone; a write from the
	/// page has no effect.
	/// </summary>
	public void SetValueFromJson(string json) { }
}
