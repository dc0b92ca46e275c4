/*
 * Turns a profile id into a cleaning target: "built-in-skip", in any case, yields one shared Skip
 * instance, and any other id yields a Clean that carries the id.
 */
using System;

namespace Lornetec.Sweeper.Types.Storage
{
public abstract record CleaningTarget
{
	static readonly Skip _skip = new();

	private CleaningTarget()
	{
	}

	public static CleaningTarget Parse(string profileId) =>
		string.Equals(profileId, "built-in-skip", StringComparison.OrdinalIgnoreCase)
			? _skip
			: new Clean(profileId);

	public sealed record Clean(string ProfileId) : CleaningTarget;
	public sealed record Skip : CleaningTarget;
}
}
