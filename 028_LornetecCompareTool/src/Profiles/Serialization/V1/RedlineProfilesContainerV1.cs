/*
 * Defines the version 1 serialized container for redline profiles and the PowerPoint settings DTO
 * nested inside each profile. On load, ToRedlineProfiles turns each stored RedlineProfileDtoV1
 * back into RedlineProfileSettings. On save, PowerPointRedlineSettingsDto.From copies the live
 * PowerPoint settings into the DTO, and ToPowerPointRedlineSettings reverses that copy. The two
 * PowerPoint methods must stay field-for-field mirrors, or a setting would be lost on a save and
 * reload round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Profiles.Serialization.V2;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.Profiles.Serialization.V1
{

    /// <summary>
    /// Because `RedlineProfileSettings` will evolve over time as new redlining features are added,
    /// the serialized profiles carry a `Version` number, so that old schema versions can be migrated
    /// to newer ones and forwards incompatible profiles can be recognised.
    /// </summary>
#pragma warning disable SA1629
#pragma warning disable SA1623
    [JsonObject]
    [Serializable]
    public class RedlineProfilesContainerV1 : IProfilesVersion, IRedlineProfilesContainer
    {
        /// <summary>
        /// The JSON key is fixed as "Version" whatever naming policy applies. ToContainerV1 sets it
        /// to 1, and each DTO in Profiles also carries its own Version.
        /// </summary>
        [JsonProperty("Version")]
        public int Version { get; set; }

        /// <summary>
        /// This is a public field rather than a property, and the JsonProperty attribute makes
        /// Newtonsoft include it under the key "Profiles". It stays null after deserializing JSON
        /// that lacks that key.
        /// </summary>
        [JsonProperty("Profiles")]
        public IEnumerable<RedlineProfileDtoV1> Profiles;

        public IEnumerable<RedlineProfileSettings> ToRedlineProfiles(bool readOnly)
        {
            // When Profiles is null, the null-conditional yields null, which goes to EmptyIfNull
            // instead of throwing. Conversion is deferred: each DTO goes through ToRedlineProfile,
            // with readOnly passed through and null as its second argument, only as the result is
            // enumerated.
            return (Profiles?.Select(p => p.ToRedlineProfile(readOnly, null))).EmptyIfNull();
        }
    }

    public record PowerPointRedlineSettingsDto
    {
        public bool ShowMatchesInGreyscale { get; set; }
        public bool AutoAdjustLayoutToResolveOverlappingEdits { get; set; }
        public bool ShowShapeMoves { get; set; }

        /// <summary>
        /// The value is copied unchanged in both directions, with no range check applied at this
        /// level.
        /// </summary>
        public int ShapeMoveThreshold { get; set; }

        public bool CompareSpeakerNotes { get; set; }

        public bool CompareSlideNumbers { get; set; }

        public bool CompareText { get; set; }

        public bool CompareGroupedShapesAndSmartArt { get; set; }

        public bool CompareTables { get; set; }

        public bool CompareImages { get; set; }

        public bool CompareCharts { get; set; }

        public bool CompareMasterSlide { get; set; }

        public bool CompareComments { get; set; }

        /// <summary>
        /// This value is serialized under the name CompareStyles but paired with CompareTextStyling
        /// on PowerPointRedlineSettings. Both conversion methods below must keep that pairing.
        /// </summary>
        public bool CompareStyles { get; set; }

        /// <summary>
        /// Builds a new settings object from the DTO values. Each of the fourteen fields written by
        /// From is read back here, so a round trip returns the same values.
        /// </summary>
        public PowerPointRedlineSettings ToPowerPointRedlineSettings()
        {
            return new PowerPointRedlineSettings
            {
                ShowMatchesInGreyscale = ShowMatchesInGreyscale,
                AutoAdjustLayoutToResolveOverlappingEdits = AutoAdjustLayoutToResolveOverlappingEdits,
                ShowShapeMoves = ShowShapeMoves,
                ShapeMoveThreshold = ShapeMoveThreshold,
                CompareSpeakerNotes = CompareSpeakerNotes,
                CompareSlideNumbers = CompareSlideNumbers,
                CompareText = CompareText,
                CompareGroupedShapesAndSmartArt = CompareGroupedShapesAndSmartArt,
                CompareTables = CompareTables,
                CompareImages = CompareImages,
                CompareCharts = CompareCharts,
                CompareMasterSlide = CompareMasterSlide,
                CompareComments = CompareComments,
                CompareTextStyling = CompareStyles
            };
        }

        /// <summary>
        /// Expects a non-null argument, because every property is read from it directly and a null
        /// would throw NullReferenceException.
        /// </summary>
        public static PowerPointRedlineSettingsDto From(PowerPointRedlineSettings powerPointRedlineSettings)
        {
            return new PowerPointRedlineSettingsDto
            {
                ShowMatchesInGreyscale = powerPointRedlineSettings.ShowMatchesInGreyscale,
                AutoAdjustLayoutToResolveOverlappingEdits = powerPointRedlineSettings
                    .AutoAdjustLayoutToResolveOverlappingEdits,
                ShowShapeMoves = powerPointRedlineSettings.ShowShapeMoves,
                ShapeMoveThreshold = powerPointRedlineSettings.ShapeMoveThreshold,
                CompareSpeakerNotes = powerPointRedlineSettings.CompareSpeakerNotes,
                CompareSlideNumbers = powerPointRedlineSettings.CompareSlideNumbers,
                CompareText = powerPointRedlineSettings.CompareText,
                CompareGroupedShapesAndSmartArt = powerPointRedlineSettings.CompareGroupedShapesAndSmartArt,
                CompareTables = powerPointRedlineSettings.CompareTables,
                CompareImages = powerPointRedlineSettings.CompareImages,
                CompareCharts = powerPointRedlineSettings.CompareCharts,
                CompareMasterSlide = powerPointRedlineSettings.CompareMasterSlide,
                CompareComments = powerPointRedlineSettings.CompareComments,
                CompareStyles = powerPointRedlineSettings.CompareTextStyling
            };
        }
    }
}
