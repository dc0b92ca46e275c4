/*
 * Lists every kind of metadata the host names, 97 members numbered 0 to 96, and ties each one to a
 * lower-case hyphenated string. The StringEnumConverter on the type makes Newtonsoft.Json write a
 * member as its EnumMember string, so AttachedFiles goes out as "attached-files" rather than 0,
 * and reads that same string back into the member. Because the string is the wire form, renaming a
 * C# member leaves the JSON unchanged, while editing an EnumMember value changes what clients must
 * send and receive. An incoming string that matches no member makes deserialization fail.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// By default StringEnumConverter also accepts a JSON integer on read, so a client sending 3
    /// gets Security. That makes the numbers part of the contract too: reordering or renumbering
    /// members would change what such input means.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataKind
    {
        /// <summary>
        /// As the 0 member, AttachedFiles is what default(EMetadataKind) holds, so an uninitialised
        /// field of this type reads as attached-files rather than as no kind.
        /// </summary>
        [EnumMember(Value = @"attached-files")]
        AttachedFiles = 0,
        [EnumMember(Value = @"bookmarks")]
        Bookmarks = 1,
        [EnumMember(Value = @"hyperlinks")]
        Hyperlinks = 2,
        [EnumMember(Value = @"security")]
        Security = 3,
        [EnumMember(Value = @"shared-document")]
        SharedDocument = 4,
        [EnumMember(Value = @"custom-ui")]
        CustomUi = 5,
        [EnumMember(Value = @"annotation")]
        Annotation = 6,
        [EnumMember(Value = @"form-field")]
        FormField = 7,
        [EnumMember(Value = @"vba-code")]
        VbaCode = 8,
        [EnumMember(Value = @"ole-object")]
        OleObject = 9,
        [EnumMember(Value = @"thumbnail")]
        Thumbnail = 10,
        [EnumMember(Value = @"ink-annotation")]
        InkAnnotation = 11,
        [EnumMember(Value = @"xml-comment")]
        XmlComment = 12,
        [EnumMember(Value = @"structured-document-tag")]
        StructuredDocumentTag = 13,
        [EnumMember(Value = @"smart-tag")]
        SmartTag = 14,
        [EnumMember(Value = @"custom-xml")]
        CustomXml = 15,
        [EnumMember(Value = @"create-document-data")]
        CreateDocumentData = 16,
        [EnumMember(Value = @"data-connections")]
        DataConnections = 17,
        [EnumMember(Value = @"scenarios")]
        Scenarios = 18,
        [EnumMember(Value = @"custom-views")]
        CustomViews = 19,
        /// <summary>
        /// From Author through UnusedMaster the names and strings repeat ETextMetadataKind in the
        /// same order, shifted by 20. Converting between the two must therefore go through the
        /// name, the string or an offset of 20: casting EMetadataKind.Author (20) straight to
        /// ETextMetadataKind gives Identifier, while ETextMetadataKind.Author is 0.
        /// </summary>
        [EnumMember(Value = @"author")]
        Author = 20,
        [EnumMember(Value = @"improper-redaction")]
        ImproperRedaction = 21,
        [EnumMember(Value = @"company")]
        Company = 22,
        [EnumMember(Value = @"content-status")]
        ContentStatus = 23,
        [EnumMember(Value = @"created-date")]
        CreatedDate = 24,
        [EnumMember(Value = @"creator")]
        Creator = 25,
        [EnumMember(Value = @"digital-signature")]
        DigitalSignature = 26,
        [EnumMember(Value = @"document-version")]
        DocumentVersion = 27,
        [EnumMember(Value = @"java-script-action")]
        JavaScriptAction = 28,
        [EnumMember(Value = @"last-saved-by")]
        LastSavedBy = 29,
        [EnumMember(Value = @"manager")]
        Manager = 30,
        [EnumMember(Value = @"modified-date")]
        ModifiedDate = 31,
        [EnumMember(Value = @"printed-date")]
        PrintedDate = 32,
        [EnumMember(Value = @"producer")]
        Producer = 33,
        [EnumMember(Value = @"revision-number")]
        RevisionNumber = 34,
        [EnumMember(Value = @"total-editing-time")]
        TotalEditingTime = 35,
        [EnumMember(Value = @"user-name")]
        UserName = 36,
        [EnumMember(Value = @"user-address")]
        UserAddress = 37,
        [EnumMember(Value = @"user-initials")]
        UserInitials = 38,
        [EnumMember(Value = @"description")]
        Description = 39,
        [EnumMember(Value = @"identifier")]
        Identifier = 40,
        [EnumMember(Value = @"language")]
        Language = 41,
        [EnumMember(Value = @"subject")]
        Subject = 42,
        [EnumMember(Value = @"title")]
        Title = 43,
        [EnumMember(Value = @"category")]
        Category = 44,
        [EnumMember(Value = @"keywords")]
        Keywords = 45,
        [EnumMember(Value = @"pages")]
        Pages = 46,
        [EnumMember(Value = @"words")]
        Words = 47,
        [EnumMember(Value = @"characters")]
        Characters = 48,
        [EnumMember(Value = @"characters-with-spaces")]
        CharactersWithSpaces = 49,
        [EnumMember(Value = @"lines")]
        Lines = 50,
        [EnumMember(Value = @"paragraphs")]
        Paragraphs = 51,
        [EnumMember(Value = @"small-text")]
        SmallText = 52,
        [EnumMember(Value = @"hidden-text")]
        HiddenText = 53,
        [EnumMember(Value = @"obfuscated-text")]
        ObfuscatedText = 54,
        [EnumMember(Value = @"highlighted-text")]
        HighlightedText = 55,
        [EnumMember(Value = @"unclassified")]
        Unclassified = 56,
        [EnumMember(Value = @"comments-author")]
        CommentsAuthor = 57,
        [EnumMember(Value = @"comments-date")]
        CommentsDate = 58,
        [EnumMember(Value = @"tracked-changes-author")]
        TrackedChangesAuthor = 59,
        [EnumMember(Value = @"tracked-changes-date")]
        TrackedChangesDate = 60,
        [EnumMember(Value = @"notes")]
        Notes = 61,
        [EnumMember(Value = @"off-slide-content")]
        OffSlideContent = 62,
        [EnumMember(Value = @"audio-files")]
        AudioFiles = 63,
        [EnumMember(Value = @"video-files")]
        VideoFiles = 64,
        [EnumMember(Value = @"formula")]
        Formula = 65,
        [EnumMember(Value = @"hidden-object")]
        HiddenObject = 66,
        [EnumMember(Value = @"hidden-column")]
        HiddenColumn = 67,
        [EnumMember(Value = @"hidden-rows")]
        HiddenRows = 68,
        [EnumMember(Value = @"links")]
        Links = 69,
        [EnumMember(Value = @"hidden-sheet")]
        HiddenSheet = 70,
        [EnumMember(Value = @"charts")]
        Charts = 71,
        [EnumMember(Value = @"picture")]
        Picture = 72,
        [EnumMember(Value = @"printer-settings")]
        PrinterSettings = 73,
        [EnumMember(Value = @"animations")]
        Animations = 74,
        [EnumMember(Value = @"hidden-slide")]
        HiddenSlide = 75,
        [EnumMember(Value = @"unused-master")]
        UnusedMaster = 76,
        /// <summary>
        /// Comments and TrackedChanges also appear in ENoteMetadataKind, as 0 and 1. An integer
        /// cast from that enum would land on AttachedFiles and Bookmarks here; only the shared
        /// strings "comments" and "tracked-changes" line the two up.
        /// </summary>
        [EnumMember(Value = @"comments")]
        Comments = 77,
        [EnumMember(Value = @"tracked-changes")]
        TrackedChanges = 78,
        /// <summary>
        /// Members from CustomProperty to AlternativeText, like AttachedFiles to CustomViews at the
        /// start, have no match in ETextMetadataKind or ENoteMetadataKind, so they can't be mapped
        /// onto either one by name.
        /// </summary>
        [EnumMember(Value = @"custom-property")]
        CustomProperty = 79,
        [EnumMember(Value = @"document-variable")]
        DocumentVariable = 80,
        [EnumMember(Value = @"extended-property")]
        ExtendedProperty = 81,
        [EnumMember(Value = @"exif")]
        Exif = 82,
        [EnumMember(Value = @"location")]
        Location = 83,
        [EnumMember(Value = @"xmp")]
        Xmp = 84,
        [EnumMember(Value = @"iptc")]
        Iptc = 85,
        [EnumMember(Value = @"maker-note")]
        MakerNote = 86,
        [EnumMember(Value = @"icc-profile")]
        IccProfile = 87,
        [EnumMember(Value = @"presentation-tag")]
        PresentationTag = 88,
        [EnumMember(Value = @"slide-tag")]
        SlideTag = 89,
        [EnumMember(Value = @"defined-name")]
        DefinedName = 90,
        [EnumMember(Value = @"defined-name-comment")]
        DefinedNameComment = 91,
        [EnumMember(Value = @"header")]
        Header = 92,
        [EnumMember(Value = @"footer")]
        Footer = 93,
        [EnumMember(Value = @"worksheet-property")]
        WorksheetProperty = 94,
        [EnumMember(Value = @"scenario-comment")]
        ScenarioComment = 95,
        /// <summary>
        /// This is the highest value; a kind appended after it takes 97 and leaves every existing
        /// number and string unchanged.
        /// </summary>
        [EnumMember(Value = @"alternative-text")]
        AlternativeText = 96,
    }
}
