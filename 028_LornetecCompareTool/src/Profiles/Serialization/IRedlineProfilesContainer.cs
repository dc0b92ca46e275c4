/*
 * Turns a profile container into redline profile settings, with a flag for admin profiles.
 */
#nullable enable

using System.Collections.Generic;

namespace Lornetec.CompareTool.Profiles.Serialization
{
	internal interface IRedlineProfilesContainer
	{
		IEnumerable<RedlineProfileSettings> ToRedlineProfiles(bool adminProfile);
	}
}
