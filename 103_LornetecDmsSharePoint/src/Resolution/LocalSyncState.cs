namespace Lornetec.Dms.SharePoint.Resolution;

public enum LocalSyncState
{
	/// <summary>
	/// The default value, for when the attributes could not be read.
	/// </summary>
	Unknown = 0,
	NotSynced,

	/// <summary>FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS not set + ATTRIBUTE_INTEGRITY_STACK.</summary>
	Hydrated,

	/// <summary>RECALL_ON_DATA_ACCESS + RECALL_ON_OPEN.</summary>
	Placeholder,
	Partial,
}
