/*
 * Carries string renderings of the admin and user comparison-type defaults and the resolver's
 * outcome, so the exported settings file shows how the default was chosen.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;

/// <summary>
/// Snapshot of how the default comparison type was resolved at export time.
/// </summary>
[Serializable]
[DataContract]
public class ComparisonTypeResolutionReport {
	/// <summary>
	/// Null when no admin value is set.
	/// </summary>
	[DataMember]
	public string AdminValue { get; set; }

	[DataMember]
	public string AdminStrategy { get; set; }

	[DataMember]
	public string UserValue { get; set; }

	[DataMember]
	public bool UserHasExplicitValue { get; set; }

	[DataMember]
	public string UserStrategy { get; set; }

	[DataMember]
	public string Resolved { get; set; }

	[DataMember]
	public string AppliedLayer { get; set; }

	[DataMember]
	public string Reason { get; set; }

	/// <summary>
	/// Null rather than empty when the resolver skipped no layer.
	/// </summary>
	[DataMember]
	public List<string> SkippedLayers { get; set; }
}
