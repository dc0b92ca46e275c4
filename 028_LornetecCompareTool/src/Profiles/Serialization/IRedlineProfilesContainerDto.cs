/*
 * Versioned container exposing a sequence of profile DTOs.
 */
using System.Collections.Generic;

namespace Lornetec.CompareTool.Profiles.Serialization;

internal interface IRedlineProfilesContainerDto : IProfilesVersion
{
	IEnumerable<IRedlineProfileDto> Profiles { get; }
}
