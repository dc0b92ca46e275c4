using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;

/// <summary>
/// The exported settings file: one flat map per section, plus the enforced keys and the
/// resolved default comparison type.
/// </summary>
[Serializable]
[DataContract]
public class SettingsFile {
	/// <summary>
	/// Null when no license validator was supplied to the serializer.
	/// </summary>
	[DataMember]
	public string LicenseProductName { get; set; }

	[DataMember]
	public IDictionary<string, object> Compare { get; set; } = new Dictionary<string, object>();

	[DataMember]
	public IDictionary<string, object> Feature { get; set; } = new Dictionary<string, object>();

	[DataMember]
	public IDictionary<string, object> RedlineProfiles { get; set; } = new Dictionary<string, object>();

	/// <summary>
	/// Entries are "Section\Key", for example "Compare\SomeKey"; null rather than empty when
	/// nothing is enforced.
	/// </summary>
	[DataMember]
	public List<string> Enforced { get; set; }

	/// <summary>
	/// Null when the snapshot could not be taken; the rest of the file is still valid.
	/// </summary>
	[DataMember]
	public ComparisonTypeResolutionReport ComparisonTypeResolution { get; set; }
}
