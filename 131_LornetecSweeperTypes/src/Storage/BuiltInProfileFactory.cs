/*
 * Builds the built-in profile set: three fixed profiles with the Standard profile as default. Each
 * profile has one rule for every supported family of every metadata kind in the registry. A
 * profile names the kinds it preserves, and every other kind takes the action its registry entry
 * names.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Creates the built-in profile collection, with rules derived from the metadata kind registry.
/// </summary>
internal static class BuiltInProfileFactory
{
	/// <summary>
	/// This matches the id of the first built-in profile, which Create sets as the default.
	/// </summary>
	internal const string StandardId = "built-in-standard";

	internal static ProfileCollection Create()
	{
		return new ProfileCollection
		{
			DefaultProfileId = StandardId,
			Profiles = CreateBuiltInProfiles().ToList()
		};
	}

	private static IEnumerable<Profile> CreateBuiltInProfiles()
	{
		yield return CreateBuiltInProfile("built-in-standard", "Standard");
		yield return CreateBuiltInProfile("built-in-preserve-regions", "Preserve named regions without changes", MetadataKind.NamedRegions);
		yield return CreateBuiltInProfile("built-in-preserve-tables", "Preserve tables without changes", MetadataKind.TableData);
	}

	private static Profile CreateBuiltInProfile(string id, string name, params MetadataKind[] toPreserve)
	{
		var preserveSet = new HashSet<MetadataKind>(toPreserve);

		return new Profile
		{
			Id = id,
			Name = name,
			Type = ProfileType.BuiltIn,
			Rules = CreateRulesForAllKinds(preserveSet)
		};
	}

	private static List<PolicyRule> CreateRulesForAllKinds(HashSet<MetadataKind> preserveSet)
	{
		var rules = new List<PolicyRule>();

		// The number of rules equals the total of supported families across all kinds, and all
		// families of one kind share a single action instance.
		foreach (var (kind, info) in MetadataInfoRegistry.Registry)
		{
			var action = preserveSet.Contains(kind)
				? new CleaningAction.Preserve()
				: DefaultActionForKind(info);

			foreach (var family in info.SupportedFamilies)
			{
				rules.Add(new PolicyRule(family, kind, action));
			}
		}

		return rules;
	}

	/// <summary>
	/// A StringReplace default with no replace value uses an empty string, and any action kind not
	/// listed falls back to Remove.
	/// </summary>
	internal static CleaningAction DefaultActionForKind(MetadataInfo info) =>
		info.DefaultAction switch
		{
			CleaningActionKind.Preserve => new CleaningAction.Preserve(),
			CleaningActionKind.Remove => new CleaningAction.Remove(),
			CleaningActionKind.StringReplace => new CleaningAction.StringReplace(info.DefaultReplaceValue ?? ""),
			CleaningActionKind.ImageReplace => new CleaningAction.ImageReplace(),
			CleaningActionKind.Flatten => new CleaningAction.Flatten(),
			_ => new CleaningAction.Remove()
		};
}
