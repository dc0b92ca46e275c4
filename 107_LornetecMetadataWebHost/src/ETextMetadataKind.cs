/*
 * Lists 57 text metadata kinds, numbered 0 to 56, each serialised through StringEnumConverter as
 * its lower-case hyphenated EnumMember string. Every member, name and string alike, matches one in
 * EMetadataKind in the same order, where the numbers are 20 higher: Author is 0 here and 20 there,
 * and UnusedMaster is 56 here and 76 there. A value therefore moves between the two enums by name,
 * by JSON string or by adding or subtracting 20. A plain cast keeps the number and changes the
 * meaning.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Integer JSON input is accepted on read as well, so a client sending 20 gets Identifier here
    /// but Author if the same payload is read as EMetadataKind.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ETextMetadataKind
    {
        /// <summary>
        /// As the 0 member, Author is what an unset ETextMetadataKind holds.
        /// </summary>
        [EnumMember(Value = @"author")]
        Author = 0,
        [EnumMember(Value = @"improper-redaction")]
        ImproperRedaction = 1,
        [EnumMember(Value = @"company")]
        Company = 2,
        [EnumMember(Value = @"content-status")]
        ContentStatus = 3,
        [EnumMember(Value = @"created-date")]
        CreatedDate = 4,
        [EnumMember(Value = @"creator")]
        Creator = 5,
        [EnumMember(Value = @"digital-signature")]
        DigitalSignature = 6,
        [EnumMember(Value = @"document-version")]
        DocumentVersion = 7,
        [EnumMember(Value = @"java-script-action")]
        JavaScriptAction = 8,
        [EnumMember(Value = @"last-saved-by")]
        LastSavedBy = 9,
        [EnumMember(Value = @"manager")]
        Manager = 10,
        [EnumMember(Value = @"modified-date")]
        ModifiedDate = 11,
        [EnumMember(Value = @"printed-date")]
        PrintedDate = 12,
        [EnumMember(Value = @"producer")]
        Producer = 13,
        [EnumMember(Value = @"revision-number")]
        RevisionNumber = 14,
        [EnumMember(Value = @"total-editing-time")]
        TotalEditingTime = 15,
        [EnumMember(Value = @"user-name")]
        UserName = 16,
        [EnumMember(Value = @"user-address")]
        UserAddress = 17,
        [EnumMember(Value = @"user-initials")]
        UserInitials = 18,
        [EnumMember(Value = @"description")]
        Description = 19,
        [EnumMember(Value = @"identifier")]
        Identifier = 20,
        [EnumMember(Value = @"language")]
        Language = 21,
        [EnumMember(Value = @"subject")]
        Subject = 22,
        [EnumMember(Value = @"title")]
        Title = 23,
        [EnumMember(Value = @"category")]
        Category = 24,
        [EnumMember(Value = @"keywords")]
        Keywords = 25,
        [EnumMember(Value = @"pages")]
        Pages = 26,
        [EnumMember(Value = @"words")]
        Words = 27,
        [EnumMember(Value = @"characters")]
        Characters = 28,
        [EnumMember(Value = @"characters-with-spaces")]
        CharactersWithSpaces = 29,
        [EnumMember(Value = @"lines")]
        Lines = 30,
        [EnumMember(Value = @"paragraphs")]
        Paragraphs = 31,
        [EnumMember(Value = @"small-text")]
        SmallText = 32,
        [EnumMember(Value = @"hidden-text")]
        HiddenText = 33,
        [EnumMember(Value = @"obfuscated-text")]
        ObfuscatedText = 34,
        [EnumMember(Value = @"highlighted-text")]
        HighlightedText = 35,
        [EnumMember(Value = @"unclassified")]
        Unclassified = 36,
        /// <summary>
        /// CommentsAuthor through TrackedChangesDate are separate kinds from Comments and
        /// TrackedChanges in ENoteMetadataKind. Their strings carry an "-author" or "-date" suffix,
        /// so neither set deserializes as the other.
        /// </summary>
        [EnumMember(Value = @"comments-author")]
        CommentsAuthor = 37,
        [EnumMember(Value = @"comments-date")]
        CommentsDate = 38,
        [EnumMember(Value = @"tracked-changes-author")]
        TrackedChangesAuthor = 39,
        [EnumMember(Value = @"tracked-changes-date")]
        TrackedChangesDate = 40,
        [EnumMember(Value = @"notes")]
        Notes = 41,
        [EnumMember(Value = @"off-slide-content")]
        OffSlideContent = 42,
        [EnumMember(Value = @"audio-files")]
        AudioFiles = 43,
        [EnumMember(Value = @"video-files")]
        VideoFiles = 44,
        [EnumMember(Value = @"formula")]
        Formula = 45,
        [EnumMember(Value = @"hidden-object")]
        HiddenObject = 46,
        [EnumMember(Value = @"hidden-column")]
        HiddenColumn = 47,
        [EnumMember(Value = @"hidden-rows")]
        HiddenRows = 48,
        [EnumMember(Value = @"links")]
        Links = 49,
        [EnumMember(Value = @"hidden-sheet")]
        HiddenSheet = 50,
        [EnumMember(Value = @"charts")]
        Charts = 51,
        [EnumMember(Value = @"picture")]
        Picture = 52,
        [EnumMember(Value = @"printer-settings")]
        PrinterSettings = 53,
        [EnumMember(Value = @"animations")]
        Animations = 54,
        [EnumMember(Value = @"hidden-slide")]
        HiddenSlide = 55,
        /// <summary>
        /// This is the highest value here. EMetadataKind values below 20 or above 76 have no member
        /// in this enum; subtracting 20 from them gives a number outside 0 to 56.
        /// </summary>
        [EnumMember(Value = @"unused-master")]
        UnusedMaster = 56,
    }
}
