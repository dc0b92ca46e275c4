/*
 * Describes the version-2 stored form of a comparison profile as a Newtonsoft.Json object. It
 * holds a name, a schema number, two timestamps, a long list of nullable comparison and display
 * options, nested DTOs for style changes, redline markup, slide-deck and spreadsheet settings, and
 * a set of enforced entries. Every value sits in a private field behind a plain get/set property
 * with no checks, so the class only carries data and leaves validation and defaults to other code.
 * Nullable members let a stored profile keep null apart from false or any enum value.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.Profiles.Serialization.V1;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

/// <summary>
/// With the JsonObject attribute at its default opt-out setting, Newtonsoft serializes the public
/// properties and does not write the private backing fields, so renaming a property changes its
/// JSON key.
/// </summary>
[Serializable]
[JsonObject]
public class RedlineProfileDtoV2 : IRedlineProfileDto, IProfilesVersion
{
    /// <summary>
    /// The constant is static and is not written to JSON, so the per-instance Version property
    /// carries the schema number instead.
    /// </summary>
    [JsonIgnore] public const int CurrentSchemaVersion = 2;

    private string? _name;
    /// <summary>
    /// Newtonsoft creates the object with the parameterless constructor before it sets properties.
    /// JSON without a Version key therefore leaves this at 2, while a JSON value such as 1
    /// overwrites it.
    /// </summary>
    private int _version = CurrentSchemaVersion;
    private DateTime? _created;
    private DateTime? _updated;
    /// <summary>
    /// Every option from here down is nullable, so a freshly created instance has each of them null
    /// rather than false.
    /// </summary>
    private bool? _compareBulletsAndNumberings;
    private bool? _compareTables;
    private bool? _compareImages;
    private bool? _compareTextBoxes;
    private bool? _compareHeaders;
    private bool? _compareFooters;
    private bool? _compareCoverPage;
    private bool? _compareHiddenText;
    private bool? _threePaneShowComments;
    private bool? _compareTablesOfContents;
    private bool? _compareWatermarks;
    private bool? _compareMathEquations;
    private bool? _compareFootnotesAndEndnotes;
    private bool? _compareFootnoteNumbering;
    private bool? _flattenDynamicContent;
    private bool? _ignoreChangesToQuotationMarks;
    private bool? _ignoreWhitespaceChanges;
    private bool? _ignoreRunnersInChangedPagesOnly;
    private bool? _deduplicateHeaderFooterChanges;
    private bool? _showChangesReport;
    private bool? _stripPdfLineNumbers;
    private bool? _styleChangesEnabled;
    /// <summary>
    /// This nested DTO stays null until it is assigned, and it is independent of
    /// StyleChangesEnabled because nothing here keeps the two consistent.
    /// </summary>
    private StyleChangeConfigDtoV2? _styleChangeConfig;
    private RedlineCommentOptionDtoV2? _commentOption;
    private bool? _preserveAcceptedComments;
    private ComparisonResolutionDtoV2? _comparisonResolution;
    private CaseSensitivityDtoV2? _caseSensitivity;
    private RedlineDefaultAuthorOptionsDtoV2? _defaultAuthorOption;
    /// <summary>
    /// This is plain text with no link in this class to DefaultAuthorOption, so it is stored
    /// whatever that option holds.
    /// </summary>
    private string? _defaultAuthorCustomOptionValue;
    private bool? _defaultAuthorLauncherDropdownVisible;
    private SummaryPagePositionDtoV2? _defaultSummaryPagePosition;
    private ViewerViewModeDtoV2? _defaultViewMode;
    private RedlineTrackChangesBehaviourDtoV2? _defaultTrackChangesBehaviour;
    private bool? _movesEnabled;
    private bool? _detectMovesIntoLargerEdits;
    private RedlineSettingsDtoV2? _redlineMarkupScheme;
    /// <summary>
    /// Can hold a record built by PowerPointRedlineSettingsDtoV2.From, and stays null when the
    /// profile stores no slide-deck settings.
    /// </summary>
    private PowerPointRedlineSettingsDtoV2? _powerPointRedlineSettings;
    private ExcelRedlineSettingsDtoV2? _excelRedlineSettings;
    private string? _filenameOutputFormat;
    /// <summary>
    /// HashSet uses the default ordinal, case-sensitive string comparer, so when JSON is read an
    /// array like ["a","a","A"] becomes two entries, "a" and "A".
    /// </summary>
    private HashSet<string>? _enforced;

    public string? Name
    {
        get => _name;
        set => _name = value;
    }

    /// <summary>
    /// The setter accepts any int, so a profile whose JSON says 1 or 99 loads into this type
    /// unchanged, and nothing here compares the value against CurrentSchemaVersion.
    /// </summary>
    public int Version
    {
        get => _version;
        set => _version = value;
    }

    /// <summary>
    /// Newtonsoft reads these from JSON date strings, and a missing or null value leaves them null.
    /// </summary>
    public DateTime? Created
    {
        get => _created;
        set => _created = value;
    }

    public DateTime? Updated
    {
        get => _updated;
        set => _updated = value;
    }

    public bool? CompareBulletsAndNumberings
    {
        get => _compareBulletsAndNumberings;
        set => _compareBulletsAndNumberings = value;
    }

    /// <summary>
    /// This applies to the profile itself, while the slide-deck record has its own CompareTables,
    /// and the two are set and stored separately.
    /// </summary>
    public bool? CompareTables
    {
        get => _compareTables;
        set => _compareTables = value;
    }

    public bool? CompareImages
    {
        get => _compareImages;
        set => _compareImages = value;
    }

    public bool? CompareTextBoxes
    {
        get => _compareTextBoxes;
        set => _compareTextBoxes = value;
    }

    public bool? CompareHeaders
    {
        get => _compareHeaders;
        set => _compareHeaders = value;
    }

    public bool? CompareFooters
    {
        get => _compareFooters;
        set => _compareFooters = value;
    }

    public bool? CompareCoverPage
    {
        get => _compareCoverPage;
        set => _compareCoverPage = value;
    }

    public bool? CompareHiddenText
    {
        get => _compareHiddenText;
        set => _compareHiddenText = value;
    }

    public bool? ThreePaneShowComments
    {
        get => _threePaneShowComments;
        set => _threePaneShowComments = value;
    }

    public bool? CompareTablesOfContents
    {
        get => _compareTablesOfContents;
        set => _compareTablesOfContents = value;
    }

    public bool? CompareWatermarks
    {
        get => _compareWatermarks;
        set => _compareWatermarks = value;
    }

    public bool? CompareMathEquations
    {
        get => _compareMathEquations;
        set => _compareMathEquations = value;
    }

    public bool? CompareFootnotesAndEndnotes
    {
        get => _compareFootnotesAndEndnotes;
        set => _compareFootnotesAndEndnotes = value;
    }

    public bool? CompareFootnoteNumbering
    {
        get => _compareFootnoteNumbering;
        set => _compareFootnoteNumbering = value;
    }

    public bool? FlattenDynamicContent
    {
        get => _flattenDynamicContent;
        set => _flattenDynamicContent = value;
    }

    public bool? IgnoreChangesToQuotationMarks
    {
        get => _ignoreChangesToQuotationMarks;
        set => _ignoreChangesToQuotationMarks = value;
    }

    public bool? IgnoreWhitespaceChanges
    {
        get => _ignoreWhitespaceChanges;
        set => _ignoreWhitespaceChanges = value;
    }

    public bool? IgnoreRunnersInChangedPagesOnly
    {
        get => _ignoreRunnersInChangedPagesOnly;
        set => _ignoreRunnersInChangedPagesOnly = value;
    }

    public bool? DeduplicateHeaderFooterChanges
    {
        get => _deduplicateHeaderFooterChanges;
        set => _deduplicateHeaderFooterChanges = value;
    }

    public bool? ShowChangesReport
    {
        get => _showChangesReport;
        set => _showChangesReport = value;
    }

    public bool? StripPdfLineNumbers
    {
        get => _stripPdfLineNumbers;
        set => _stripPdfLineNumbers = value;
    }

    public bool? StyleChangesEnabled
    {
        get => _styleChangesEnabled;
        set => _styleChangesEnabled = value;
    }

    public StyleChangeConfigDtoV2? StyleChangeConfig
    {
        get => _styleChangeConfig;
        set => _styleChangeConfig = value;
    }

    public RedlineCommentOptionDtoV2? CommentOption
    {
        get => _commentOption;
        set => _commentOption = value;
    }

    public bool? PreserveAcceptedComments
    {
        get => _preserveAcceptedComments;
        set => _preserveAcceptedComments = value;
    }

    public ComparisonResolutionDtoV2? ComparisonResolution
    {
        get => _comparisonResolution;
        set => _comparisonResolution = value;
    }

    public CaseSensitivityDtoV2? CaseSensitivity
    {
        get => _caseSensitivity;
        set => _caseSensitivity = value;
    }

    public RedlineDefaultAuthorOptionsDtoV2? DefaultAuthorOption
    {
        get => _defaultAuthorOption;
        set => _defaultAuthorOption = value;
    }

    public string? DefaultAuthorCustomOptionValue
    {
        get => _defaultAuthorCustomOptionValue;
        set => _defaultAuthorCustomOptionValue = value;
    }

    public bool? DefaultAuthorLauncherDropdownVisible
    {
        get => _defaultAuthorLauncherDropdownVisible;
        set => _defaultAuthorLauncherDropdownVisible = value;
    }

    public SummaryPagePositionDtoV2? DefaultSummaryPagePosition
    {
        get => _defaultSummaryPagePosition;
        set => _defaultSummaryPagePosition = value;
    }

    public ViewerViewModeDtoV2? DefaultViewMode
    {
        get => _defaultViewMode;
        set => _defaultViewMode = value;
    }

    public RedlineTrackChangesBehaviourDtoV2? DefaultTrackChangesBehaviour
    {
        get => _defaultTrackChangesBehaviour;
        set => _defaultTrackChangesBehaviour = value;
    }

    public bool? MovesEnabled
    {
        get => _movesEnabled;
        set => _movesEnabled = value;
    }

    public bool? DetectMovesIntoLargerEdits
    {
        get => _detectMovesIntoLargerEdits;
        set => _detectMovesIntoLargerEdits = value;
    }

    public RedlineSettingsDtoV2? RedlineMarkupScheme
    {
        get => _redlineMarkupScheme;
        set => _redlineMarkupScheme = value;
    }

    public PowerPointRedlineSettingsDtoV2? PowerPointRedlineSettings
    {
        get => _powerPointRedlineSettings;
        set => _powerPointRedlineSettings = value;
    }

    public ExcelRedlineSettingsDtoV2? ExcelRedlineSettings
    {
        get => _excelRedlineSettings;
        set => _excelRedlineSettings = value;
    }

    /// <summary>
    /// The format is stored as raw text with no pattern or placeholder check here, so an empty or
    /// malformed format survives a save and load unchanged.
    /// </summary>
    public string? FilenameOutputFormat
    {
        get => _filenameOutputFormat;
        set => _filenameOutputFormat = value;
    }

    /// <summary>
    /// The getter exposes the set itself rather than a copy, so callers that add to the returned
    /// set change this profile directly, and null is a different state from an empty set.
    /// </summary>
    public HashSet<string>? Enforced
    {
        get => _enforced;
        set => _enforced = value;
    }
}
