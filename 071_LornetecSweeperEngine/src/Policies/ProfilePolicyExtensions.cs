using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

public static class ProfilePolicyExtensions
{
	// Whether the profile has rules AND every rule's action is
	// Preserve. A profile that deliberately keeps everything
	// counts—empty or missing rules is not
	public static bool KeepsEverything(this Profile profile) =>
		profile.Rules.Count > 0 && profile.Rules.All(rule => rule.Action is CleaningAction.Preserve);

	/// <summary>
	/// Null overrides mean none. Rules go in first, in profile order, then every override, all on a
	/// policy built with MissingRulePolicy.
	/// </summary>
	public static Policy ToPolicy(this Profile profile,
		IEnumerable<PolicyOverride>? overrides = null)
	{
		Policy policy = new(new MissingRulePolicy());
		foreach (PolicyRule rule in profile.Rules)
			policy.AddRule(rule);
		foreach (PolicyOverride ovr in overrides ?? [])
			policy.AddOverride(ovr);
		return policy;
	}
}
