/*
 * Groups the V2 profiles together with a schema Version, which the constructor sets to 2.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public class RedlineProfilesContainerDtoV2 : IRedlineProfilesContainerDto, IProfilesVersion
{
    public int Version { get; set; }

    public IEnumerable<RedlineProfileDtoV2> Profiles { get; set; }

    /// <summary>
    /// IEnumerable covariance lets the V2 sequence be returned as the interface's profile sequence
    /// without copying it.
    /// </summary>
    IEnumerable<IRedlineProfileDto> IRedlineProfilesContainerDto.Profiles => Profiles;

    public RedlineProfilesContainerDtoV2()
    {
        Version = 2;
    }
}
