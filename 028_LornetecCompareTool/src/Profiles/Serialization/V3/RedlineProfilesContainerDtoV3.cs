/*
 * Wraps a sequence of V3 profiles, stamped at construction with the profile class's schema number
 * so both share one version.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Profiles.Serialization.V3;

[Serializable]
public class RedlineProfilesContainerDtoV3 : IRedlineProfilesContainerDto, IProfilesVersion
{
    int _version;
    IEnumerable<RedlineProfileDtoV3>? _profiles;
    public int Version { get => _version; set => _version = value; }
    public IEnumerable<RedlineProfileDtoV3>? Profiles
    {
      get => _profiles;
      set => _profiles = value;
    }

    /// <summary>
    /// Covariance lets the same sequence serve as IRedlineProfileDto items without copying.
    /// </summary>
    IEnumerable<IRedlineProfileDto>? IRedlineProfilesContainerDto.Profiles => Profiles;

    public RedlineProfilesContainerDtoV3(  )
    {
      _version = RedlineProfileDtoV3.CurrentSchemaVersion;
    }
}
