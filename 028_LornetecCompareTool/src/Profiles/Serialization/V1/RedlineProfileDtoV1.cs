/*
 * Holds a version 1 stored redline profile for Newtonsoft.Json. Every setting except Version is
 * nullable, so a setting absent from the JSON stays null instead of taking a type default. Nested
 * options and enums use their own V1 storage types. It implements IRedlineProfileDto and
 * IProfilesVersion, so callers can read Version before deciding how to migrate it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
[JsonObject]
public class RedlineProfileDtoV1 : IRedlineProfileDto, IProfilesVersion
{
    /// <summary>
    /// Holds the same number that the constructor writes into Version.
    /// </summary>
    [JsonIgnore]
    public const int CurrentSchemaVersion = 1;

    public string? Name { get; set; }

    public int Version { get; set; }

    public DateTime? Created { get; set; }

    public DateTime? Updated { get; set; }

    /// <summary>
    /// Obsolete only raises compiler warnings; the property still reads and writes its JSON value.
    /// </summary>
    [Obsolete("Superseded by CompareHeader/CompareFooter")]
    public bool? CompareHeadersAndFooters { get; set; }

    public bool? CompareBulletsAndNumberings { get; set; }

    public bool? CompareTables { get; set; }

    public bool? CompareImages { get; set; }

    public bool? CompareTextBoxes { get; set; }

    public bool? CompareHeaders { get; set; }

    public bool? CompareFooters { get; set; }

    public bool? CompareCoverPage { get; set; }

    public bool? CompareHiddenText { get; set; }

    public bool? CompareTablesOfContents { get; set; }

    public bool? CompareWatermarks { get; set; }

    public bool? CompareMathEquations { get; set; }

    public bool? CompareFootnotesAndEndnotes { get; set; }

    public bool? StyleChangesEnabled { get; set; }

    public StyleChangeConfigDtoV1? StyleChangeConfig { get; set; }

    public RedlineCommentOptionDtoV1? CommentOption { get; set; }

    public bool? PreserveAcceptedComments { get; set; }

    /// <summary>
    /// Maps the JSON key SmallChangesLevel onto this property, so stored files keep that key even
    /// though the property name differs.
    /// </summary>
    [JsonProperty("SmallChangesLevel")]
    public ComparisonResolutionDtoV1? ComparisonResolution { get; set; }

    public CaseSensitivityDtoV1? CaseSensitivity { get; set; }

    public RedlineDefaultAuthorOptionsDtoV1? DefaultAuthorOption { get; set; }

    public string? DefaultAuthorCustomOptionValue { get; set; }

    public bool? DefaultAuthorLauncherDropdownVisible { get; set; }

    public SummaryPagePositionDtoV1? DefaultSummaryPagePosition { get; set; }

    public ViewerViewModeDtoV1? DefaultViewMode { get; set; }

    public RedlineTrackChangesBehaviourDtoV1? DefaultTrackChangesBehaviour { get; set; }

    public bool? MovesEnabled { get; set; }

    public RedlineSettingsDtoV1? RedlineMarkupScheme { get; set; }

    public PowerPointRedlineSettingsDtoV1? PowerPointRedlineSettings { get; set; }

    public string? FilenameOutputFormat { get; set; }

    public HashSet<string>? Enforced { get; set; }

    public RedlineProfileDtoV1()
    {
        // Newtonsoft.Json runs this constructor before it sets properties, so a Version in the
        // JSON replaces 1 and a missing one leaves it at 1.
        Version = 1;
    }
}
