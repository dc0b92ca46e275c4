using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{
    /// <summary>
    /// Serializable container for Word settings and profiles.
    /// </summary>
    /// <remarks>
    /// This DTO are expected to be serialized as JSON and version 1.
    /// </remarks>
    [Serializable]
    [JsonObject]
    public class RedlineProfilesContainerDtoV1 : IRedlineProfilesContainerDto, IProfilesVersion
    {
        /// <summary>
        /// Version of this serializable container, part of the the <see cref="IProfilesVersion"/> contract.
        /// </summary>
        public int Version { get; set; } = 1;

        /// <summary>
        /// Wrap <see cref="Profiles"/> to support interface and make testing easier.
        /// </summary>
        public IEnumerable<RedlineProfileDtoV1> Profiles { get; set; }

        /// <summary>
        /// Explicit interface implementation that returns the same sequence as the typed property
        /// through IEnumerable covariance. No copy is made, and a null Profiles stays null here.
        /// </summary>
        IEnumerable<IRedlineProfileDto> IRedlineProfilesContainerDto.Profiles => this.Profiles;
    }
}
