using Lornetec.Sweeper.Engine.Reports;
namespace Lornetec.Sweeper.Engine.Policies;

// Policy entry resolution. Consumers (engines) ask for the action against an
// already-known entry instead of mixing kinds and instances into one call.
public static class PolicyExtensions
{
	/// <summary>
	/// Only the entry's Kind picks the action; no other field of the entry is consulted.
	/// </summary>
	public static CleaningAction GetAction(
		this IPolicy policy,
		ResourcePath path,
		MetadataEntry entry) => policy.GetAction(path, entry.Kind);
}
