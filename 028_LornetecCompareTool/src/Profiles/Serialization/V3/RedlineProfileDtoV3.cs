/*
 * Holds one comparison profile as a flat set of JSON-serializable properties for schema version 3,
 * read and written through Newtonsoft.Json. Almost every setting is nullable, so a profile can
 * record that a value was absent rather than forcing a false or a default. Nested settings and
 * enum-like values reuse the V2 DTO types imported here, so only this outer shape carries the V3
 * number. A new instance starts at Version 3. When Newtonsoft deserializes, it runs the
 * parameterless constructor first and then assigns Version from the JSON, so a stored number
 * replaces the 3.
 */
using System;
using System.Collections.Generic;
using Lornetec.CompareTool.Profiles.Serialization.V2;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.Profiles.Serialization.V3;

[ Serializable ]
[ JsonObject ]
public class RedlineProfileDtoV3 : IRedlineProfileDto, IProfilesVersion
{
    /// <summary>
    /// Backing fields for the properties below. Each starts as null except _version, so an unset
    /// option and an explicit false stay distinguishable.
    /// </summary>
    string? _name;
    int _version;
    DateTime? _created;
    DateTime? _updated;
    bool? _compareBulletsAndNumberings;
    bool? _compareTables;
    bool? _compareImages;
    bool? _compareTextBoxes;
    bool? _compareHeaders;
    bool? _compareFooters;
    bool? _compareCoverPage;
    bool? _compareHiddenText;
    bool? _compareTablesOfContents;
    bool? _compareWatermarks;
    bool? _compareMathEquations;
    bool? _compareFootnotesAndEndnotes;
    bool? _compareFootnoteNumbering;
    bool? _flattenDynamicContent;
    bool? _ignoreChangesToQuotationMarks;
    bool? _ignoreWhitespaceChanges;
    bool? _ignoreRunnersInChangedPagesOnly;
    bool? _deduplicateHeaderFooterChanges;
    bool? _showChangesReport;
    bool? _stripPdfLineNumbers;
    bool? _styleChangesEnabled;
    /// <summary>
    /// These nested option groups are typed with V2 DTO classes, so their JSON shape is whatever
    /// those classes define, unchanged by this V3 wrapper.
    /// </summary>
    StyleChangeConfigDtoV2? _styleChangeConfig;
    RedlineCommentOptionDtoV2? _commentOption;
    bool? _preserveAcceptedComments;
    ComparisonResolutionDtoV2? _comparisonResolution;
    CaseSensitivityDtoV2? _caseSensitivity;
    RedlineDefaultAuthorOptionsDtoV2? _defaultAuthorOption;
    string? _defaultAuthorCustomOptionValue;
    bool? _defaultAuthorLauncherDropdownVisible;
    RedlineTrackChangesBehaviourDtoV2? _defaultTrackChangesBehaviour;
    bool? _movesEnabled;
    bool? _detectMovesIntoLargerEdits;
    RedlineSettingsDtoV2? _redlineMarkupScheme;
    PowerPointRedlineSettingsDtoV2? _powerPointRedlineSettings;
    ExcelRedlineSettingsDtoV2? _excelRedlineSettings;
    /// <summary>
    /// As a HashSet, duplicate strings in a stored array collapse to one entry on read, and no
    /// particular order is kept when it is written back.
    /// </summary>
    HashSet<string>? _enforced;
    /// <summary>
    /// A const is static, so Newtonsoft would not write it in any case; the schema number reaches
    /// JSON only through the Version property.
    /// </summary>
    [ JsonIgnore ]
    public const int CurrentSchemaVersion = 3;
    public string? Name { get => _name; set => _name = value; }
    /// <summary>
    /// Settable so deserialization can restore the stored schema number; for example, JSON with
    /// "Version": 2 read into this class leaves Version at 2, not 3.
    /// </summary>
    public int Version { get => _version; set => _version = value; }
    public DateTime? Created { get => _created; set => _created = value; }
    public DateTime? Updated { get => _updated; set => _updated = value; }
    public bool? CompareBulletsAndNumberings { get => _compareBulletsAndNumberings; set => _compareBulletsAndNumberings = value; }
    public bool? CompareTables { get => _compareTables; set => _compareTables = value; }
    public bool? CompareImages { get => _compareImages; set => _compareImages = value; }
    public bool? CompareTextBoxes { get => _compareTextBoxes; set => _compareTextBoxes = value; }
    public bool? CompareHeaders { get => _compareHeaders; set => _compareHeaders = value; }
    public bool? CompareFooters { get => _compareFooters; set => _compareFooters = value; }
    public bool? CompareCoverPage { get => _compareCoverPage; set => _compareCoverPage = value; }
    public bool? CompareHiddenText { get => _compareHiddenText; set => _compareHiddenText = value; }
    public bool? CompareTablesOfContents { get => _compareTablesOfContents; set => _compareTablesOfContents = value; }
    public bool? CompareWatermarks { get => _compareWatermarks; set => _compareWatermarks = value; }
    public bool? CompareMathEquations { get => _compareMathEquations; set => _compareMathEquations = value; }
    public bool? CompareFootnotesAndEndnotes { get => _compareFootnotesAndEndnotes; set => _compareFootnotesAndEndnotes = value; }
    public bool? CompareFootnoteNumbering { get => _compareFootnoteNumbering; set => _compareFootnoteNumbering = value; }
    public bool? FlattenDynamicContent { get => _flattenDynamicContent; set => _flattenDynamicContent = value; }
    public bool? IgnoreChangesToQuotationMarks { get => _ignoreChangesToQuotationMarks; set => _ignoreChangesToQuotationMarks = value; }
    public bool? IgnoreWhitespaceChanges { get => _ignoreWhitespaceChanges; set => _ignoreWhitespaceChanges = value; }
    public bool? IgnoreRunnersInChangedPagesOnly { get => _ignoreRunnersInChangedPagesOnly; set => _ignoreRunnersInChangedPagesOnly = value; }
    public bool? DeduplicateHeaderFooterChanges { get => _deduplicateHeaderFooterChanges; set => _deduplicateHeaderFooterChanges = value; }
    public bool? ShowChangesReport { get => _showChangesReport; set => _showChangesReport = value; }
    /// <summary>
    /// With NullValueHandling.Ignore, a null value is left out of the written JSON entirely, and a
    /// document without this key reads back as null; the other properties follow the serializer's
    /// own null handling.
    /// </summary>
    [ JsonProperty( NullValueHandling = NullValueHandling.Ignore ) ]
    public bool? StripPdfLineNumbers { get => _stripPdfLineNumbers; set => _stripPdfLineNumbers = value; }
    public bool? StyleChangesEnabled { get => _styleChangesEnabled; set => _styleChangesEnabled = value; }
    public StyleChangeConfigDtoV2? StyleChangeConfig { get => _styleChangeConfig; set => _styleChangeConfig = value; }
    public RedlineCommentOptionDtoV2? CommentOption { get => _commentOption; set => _commentOption = value; }
    public bool? PreserveAcceptedComments { get => _preserveAcceptedComments; set => _preserveAcceptedComments = value; }
    public ComparisonResolutionDtoV2? ComparisonResolution { get => _comparisonResolution; set => _comparisonResolution = value; }
    public CaseSensitivityDtoV2? CaseSensitivity { get => _caseSensitivity; set => _caseSensitivity = value; }
    public RedlineDefaultAuthorOptionsDtoV2? DefaultAuthorOption { get => _defaultAuthorOption; set => _defaultAuthorOption = value; }
    public string? DefaultAuthorCustomOptionValue { get => _defaultAuthorCustomOptionValue; set => _defaultAuthorCustomOptionValue = value; }
    public bool? DefaultAuthorLauncherDropdownVisible { get => _defaultAuthorLauncherDropdownVisible; set => _defaultAuthorLauncherDropdownVisible = value; }
    public RedlineTrackChangesBehaviourDtoV2? DefaultTrackChangesBehaviour { get => _defaultTrackChangesBehaviour; set => _defaultTrackChangesBehaviour = value; }
    public bool? MovesEnabled { get => _movesEnabled; set => _movesEnabled = value; }
    public bool? DetectMovesIntoLargerEdits { get => _detectMovesIntoLargerEdits; set => _detectMovesIntoLargerEdits = value; }
    public RedlineSettingsDtoV2? RedlineMarkupScheme { get => _redlineMarkupScheme; set => _redlineMarkupScheme = value; }
    public PowerPointRedlineSettingsDtoV2? PowerPointRedlineSettings { get => _powerPointRedlineSettings; set => _powerPointRedlineSettings = value; }
    public ExcelRedlineSettingsDtoV2? ExcelRedlineSettings { get => _excelRedlineSettings; set => _excelRedlineSettings = value; }

    /// <summary>
    /// Null and an empty set are different states here: under default serializer settings, null is
    /// written as JSON null and an empty set as an empty array.
    /// </summary>
    public HashSet<string>? Enforced { get => _enforced; set => _enforced = value; }

    /// <summary>
    /// Stamps new profiles with the current schema number, so a profile built in code serializes as
    /// version 3 without the caller setting it.
    /// </summary>
    public RedlineProfileDtoV3(  )
    {
      _version = CurrentSchemaVersion;
    }
}
