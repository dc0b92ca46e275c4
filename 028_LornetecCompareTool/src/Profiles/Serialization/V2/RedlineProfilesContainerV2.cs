/*
 * Holds version 2 serialized profiles and converts them back to RedlineProfileSettings lazily,
 * passing a null Profiles through EmptyIfNull instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.Profiles.Serialization.V2
{
#pragma warning disable SA1629
#pragma warning disable SA1623
    [Serializable]
    public class RedlineProfilesContainerV2  : IProfilesVersion, IRedlineProfilesContainer
    {
        /// <summary>
        /// ToContainerV2 sets this to 2.
        /// </summary>
        public int Version { get; set; }

        public IEnumerable<RedlineProfileDtoV2> Profiles;

        public IEnumerable<RedlineProfileSettings> ToRedlineProfiles(bool readOnly)
        {
            return (Profiles?.Select(p => p.ToRedlineProfile(readOnly, null))).EmptyIfNull();
        }
    }
}
