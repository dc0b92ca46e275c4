namespace Lornetec.Settings.Collections;

using System.Text.Json.Nodes;

/// <summary>
/// ReadOnly carries the read state; Failed always carries Readable.
/// </summary>
public enum CollectionSaveStatus { Saved, ReadOnly, Failed }

/// Where an item entered the effective view.
public enum ItemOrigin { BuiltIn, Admin, Own }

/// Applies enforced values to items on load and strips them again
/// from submitted items on save.
public interface ICollectionEnforcement
{
	/// <summary>
	/// The store passes a copy, which may be changed and returned.
	/// </summary>
	JsonObject Apply(string list, JsonObject item);

	/// Re-express a submitted item against its stored counterpart, if any.
	JsonObject Strip(string list, JsonObject submitted,
		JsonObject? stored);
}
