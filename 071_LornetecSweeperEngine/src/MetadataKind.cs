/*
 * Enumerates the kinds of metadata and hidden content that scan and clean reports name, grouped by
 * the format they come from. The attribute makes LispCaseStringEnumConverter write each member to
 * JSON as a string.
 */
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Engine;

/// <summary>
/// JSON holds the converted member name, so renaming a member changes its serialized form and
/// breaks stored reports or policies that use the old name.
/// </summary>
[System.SerializableAttribute]
[JsonConverterAttribute(typeof(LispCaseStringEnumConverter))]
public enum MetadataKind
{
    #region Docx
    /// <summary>
    /// No member declares a value, so Author is 0 and each later member is one more. Inserting a
    /// member mid-list renumbers every member after it.
    /// </summary>
    Author,
    Comments,
    CommentsAuthor,
    CommentsDate,
    Notes,
    OffSlideContent,
    AudioFiles,
    VideoFiles,
    #endregion

    #region Dublin Core
    Company,
    ContentStatus,
    CreatedDate,
    Creator,
    DigitalSignature,
    DocumentVersion,
    JavaScript,
    LastSavedBy,
    Manager,
    ModifiedDate,
    PrintedDate,
    Producer,
    RevisionNumber,
    Security,
    SharedDocument,
    TotalEditingTime,
    UserName,
    UserAddress,
    UserInitials,
    TrackedChanges,
    TrackedChangesAuthor,
    TrackedChangesDate,
    AttachedFiles,
    #endregion

    #region Other types
    Bookmarks,
    Hyperlinks,
    Description,
    Identifier,
    Language,
    Subject,
    Title,
    Category,
    Keywords,
    Pages,
    Words,
    Characters,
    CharactersWithSpaces,
    Lines,
    Paragraphs,
    Annotation,
    FormField,
    ImproperRedaction,
    VbaCode,
    Formula,
    DocumentVariable,
    OleObject,
    Thumbnail,
    InkAnnotation,
    XmlComment,
    SmallText,
    HiddenText,
    HighlightedText,
    ObfuscatedText,
    StructuredDocumentTag,
    SmartTag,
    PresentationTag,
    SlideTag,
    CustomXml,
    CustomProperty,
    CustomUi,
    DataConnections,
    DefinedName,
    DefinedNameComment,
    Header,
    Footer,
    HiddenObject,
    HiddenColumn,
    HiddenRows,
    Links,
    WorksheetProperty,
    HiddenSheet,
    Scenarios,
    ScenarioComment,
    AlternativeText,
    CustomViews,
    Charts,
    Picture,
    PrinterSettings,
    Animations,
    HiddenSlide,
    UnusedMaster,
    Unclassified,
    ExtendedProperty,
    #endregion

    #region image data http://www.exiv2.org/tags.html
    Exif,
    Location, // GPS data for earth based coordinate system - string
    Xmp,      // extra set of custom XML stuff, picked up by photo software. Pretty big.
    Iptc,
    MakerNote,
    IccProfile,
    #endregion

    CreateDocumentData,

    // Named by 131's built-in profiles (preserve named regions / tables) and by its profile store,
    // where DocumentProperties is split into DocumentPropertiesFilename and DocumentPropertiesUserName.
    NamedRegions,
    TableData,
    /// <summary>
    /// DocumentProperties and its two split forms are separate, unrelated values. The enum is not a
    /// flags type, so the split forms cannot be combined into DocumentProperties.
    /// </summary>
    DocumentProperties,
    DocumentPropertiesFilename,
    DocumentPropertiesUserName
}
