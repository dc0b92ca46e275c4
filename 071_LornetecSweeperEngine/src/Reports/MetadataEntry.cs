/*
 * Defines the set of metadata findings the sweeper reports, as immutable records nested inside one
 * abstract base. Each sealed leaf fixes its MetadataKind in its base-constructor call, so callers
 * build a finding from its payload alone and cannot pair that leaf with another kind; MediaTag is
 * the exception, since its caller picks the kind. Payloads pass up through the abstract shape
 * records, which expose Value, Key, or Name and Date to consumers. Nothing here checks input:
 * null, empty or duplicate strings are stored as given. The only members are the ones the compiler
 * generates for records.
 */
namespace Lornetec.Sweeper.Engine.Reports;

/// <summary>
/// A single metadata finding, modeled as a recursive sum-type: each record
/// corresponds to a specific <see cref="MetadataKind"/> and carries strongly
/// typed properties. Outer abstract categories (<see cref="TextProperty"/>,
/// <see cref="KeyValueProperty"/>, <see cref="NoteProperty"/>,
/// <see cref="EmptyProperty"/>) group kinds with the same shape so consumers
/// that don't need kind-level specificity can pattern-match at the shape
/// level.
/// </summary>
/// <remarks>
/// <para>
/// Design notes:
/// </para>
/// <list type="bullet">
/// <item>
/// Every variant is a <c>record</c> with <c>init</c>-only properties,
/// so consumers get value equality for free.
/// </item>
/// <item>
/// Five outer abstract categories ride on top of the
/// <see cref="MetadataKind"/> discriminator: <see cref="TextProperty"/>
/// (single <c>Value</c>), <see cref="KeyValueProperty"/> (<c>Key</c>
/// + <c>Value</c>), <see cref="NoteProperty"/> (<c>Name</c> + <c>Date</c>),
/// <see cref="EmptyProperty"/> (unit), and <see cref="StyleProperty"/>
/// (a branch of <see cref="TextProperty"/> for run-level formatting
/// findings). One enum discriminator and one <c>is</c> pattern-match
/// give consumers both the precise kind and the coarse shape without
/// a second field.
/// </item>
/// <item>
/// <see cref="MediaTag"/> supports several <c>{ Key, Value }</c> kinds
/// via a <c>Kind</c> parameter that defaults to
/// <see cref="MetadataKind.CustomProperty"/>.
/// </item>
/// </list>
/// </remarks>
public abstract record MetadataEntry(MetadataKind Kind)
{
    // ===== Shapes =====

    public abstract record EmptyProperty(MetadataKind Kind)
        : MetadataEntry(Kind);

    /// <summary>
    /// Every leaf with a single string payload ends up here, including the style findings that come
    /// through StyleProperty. A switch whose TextProperty arm comes before its StyleProperty arm
    /// will therefore catch the style cases first, so order arms from most to least derived.
    /// </summary>
    public abstract record TextProperty(MetadataKind Kind, string Value)
        : MetadataEntry(Kind);

    /// <summary>
    /// Name and Date are plain strings that are neither parsed nor normalized. Two findings that
    /// differ only in how the date is written therefore compare as unequal.
    /// </summary>
    public abstract record NoteProperty(MetadataKind Kind, string Name, string Date)
        : MetadataEntry(Kind);

    /// <summary>
    /// Record equality includes the runtime type. Two leaves of this shape with the same Kind, Key
    /// and Value are still unequal when their record types differ; see CustomProperty and MediaTag
    /// below.
    /// </summary>
    public abstract record KeyValueProperty(MetadataKind Kind, string Key, string Value)
        : MetadataEntry(Kind);

    // ===== Text =====

    public sealed record Author(string Value)
        : TextProperty(MetadataKind.Author, Value);

    public sealed record ImproperRedaction(string Value)
        : TextProperty(MetadataKind.ImproperRedaction, Value);

    // ===== Notes =====

    public sealed record Comments(string Name, string Date)
        : NoteProperty(MetadataKind.Comments, Name, Date);

    /// <summary>
    /// The author and the date of a comment also exist as separate leaves of the text shape. A
    /// consumer that matches only NoteProperty sees Comments but not CommentsAuthor or
    /// CommentsDate.
    /// </summary>
    public sealed record CommentsAuthor(string Value)
        : TextProperty(MetadataKind.CommentsAuthor, Value);

    public sealed record CommentsDate(string Value)
        : TextProperty(MetadataKind.CommentsDate, Value);

    public sealed record Notes(string Value)
        : TextProperty(MetadataKind.Notes, Value);

    // ===== Off-slide =====

    public sealed record OffSlideContent(string Value)
        : TextProperty(MetadataKind.OffSlideContent, Value);

    public sealed record AudioFiles(string Value)
        : TextProperty(MetadataKind.AudioFiles, Value);

    public sealed record VideoFiles(string Value)
        : TextProperty(MetadataKind.VideoFiles, Value);

    // ===== Properties =====

    public sealed record Company(string Value)
        : TextProperty(MetadataKind.Company, Value);

    public sealed record ContentStatus(string Value)
        : TextProperty(MetadataKind.ContentStatus, Value);

    /// <summary>
    /// Dates in this group are carried as strings. Ordering findings by date means parsing Value
    /// first, because comparing the raw text orders them lexically.
    /// </summary>
    public sealed record CreatedDate(string Value)
        : TextProperty(MetadataKind.CreatedDate, Value);

    public sealed record Creator(string Value)
        : TextProperty(MetadataKind.Creator, Value);

    public sealed record DigitalSignature(string Value)
        : TextProperty(MetadataKind.DigitalSignature, Value);

    public sealed record DocumentVersion(string Value)
        : TextProperty(MetadataKind.DocumentVersion, Value);

    /// <summary>
    /// The record name and its kind differ here: JavaScriptAction reports MetadataKind.JavaScript.
    /// Hyperlink, Chart, Animation and CustomUI also differ from their kinds, so search by the enum
    /// member when tracing where a kind is produced.
    /// </summary>
    public sealed record JavaScriptAction(string Value)
        : TextProperty(MetadataKind.JavaScript, Value);

    public sealed record LastSavedBy(string Value)
        : TextProperty(MetadataKind.LastSavedBy, Value);

    public sealed record Manager(string Value)
        : TextProperty(MetadataKind.Manager, Value);

    public sealed record ModifiedDate(string Value)
        : TextProperty(MetadataKind.ModifiedDate, Value);

    public sealed record PrintedDate(string Value)
        : TextProperty(MetadataKind.PrintedDate, Value);

    public sealed record Producer(string Value)
        : TextProperty(MetadataKind.Producer, Value);

    public sealed record RevisionNumber(string Value)
        : TextProperty(MetadataKind.RevisionNumber, Value);

    public sealed record Security(string Value)
        : TextProperty(MetadataKind.Security, Value);

    public sealed record SharedDocument(string Value)
        : TextProperty(MetadataKind.SharedDocument, Value);

    public sealed record TotalEditingTime(string Value)
        : TextProperty(MetadataKind.TotalEditingTime, Value);

    public sealed record UserName(string Value)
        : TextProperty(MetadataKind.UserName, Value);

    public sealed record UserAddress(string Value)
        : TextProperty(MetadataKind.UserAddress, Value);

    public sealed record UserInitials(string Value)
        : TextProperty(MetadataKind.UserInitials, Value);

    // ===== Notes =====

    public sealed record TrackedChanges(string Name, string Date)
        : NoteProperty(MetadataKind.TrackedChanges, Name, Date);

    /// <summary>
    /// Follows the same pattern as the Comments group: TrackedChanges is a NoteProperty with both
    /// name and date, and the author and date also appear as separate text-shape leaves.
    /// </summary>
    public sealed record TrackedChangesAuthor(string Value)
        : TextProperty(MetadataKind.TrackedChangesAuthor, Value);

    public sealed record TrackedChangesDate(string Value)
        : TextProperty(MetadataKind.TrackedChangesDate, Value);

    // ===== Property =====

    public sealed record AttachedFiles(string Value)
        : TextProperty(MetadataKind.AttachedFiles, Value);

    /// <summary>
    /// This finding has no payload, and records derive equality from their fields. Since this one
    /// has nothing beyond Kind, every Bookmarks instance equals every other. As a result it
    /// collapses to a single entry in a set or as a dictionary key, and the same holds for each
    /// EmptyProperty leaf below.
    /// </summary>
    public sealed record Bookmarks() : EmptyProperty(MetadataKind.Bookmarks);

    public sealed record Hyperlink(string Value)
        : TextProperty(MetadataKind.Hyperlinks, Value);

    public sealed record Description(string Value)
        : TextProperty(MetadataKind.Description, Value);

    public sealed record Identifier(string Value)
        : TextProperty(MetadataKind.Identifier, Value);

    public sealed record Language(string Value)
        : TextProperty(MetadataKind.Language, Value);

    public sealed record Subject(string Value)
        : TextProperty(MetadataKind.Subject, Value);

    public sealed record Title(string Value)
        : TextProperty(MetadataKind.Title, Value);

    public sealed record Category(string Value)
        : TextProperty(MetadataKind.Category, Value);

    public sealed record Keywords(string Value)
        : TextProperty(MetadataKind.Keywords, Value);

    /// <summary>
    /// Counts such as pages, words and lines are also strings. Under ordinal comparison "10" sorts
    /// before "9", so any numeric use needs integer parsing first.
    /// </summary>
    public sealed record Pages(string Value)
        : TextProperty(MetadataKind.Pages, Value);

    public sealed record Words(string Value)
        : TextProperty(MetadataKind.Words, Value);

    public sealed record Characters(string Value)
        : TextProperty(MetadataKind.Characters, Value);

    public sealed record CharactersWithSpaces(string Value)
        : TextProperty(MetadataKind.CharactersWithSpaces, Value);

    public sealed record Lines(string Value)
        : TextProperty(MetadataKind.Lines, Value);

    public sealed record Paragraphs(string Value)
        : TextProperty(MetadataKind.Paragraphs, Value);

    // ===== Annotations =====

    public sealed record Annotation(string Name, string Date)
        : NoteProperty(MetadataKind.Annotation, Name, Date);

    public sealed record FormField(string Value)
        : TextProperty(MetadataKind.FormField, Value);

    /// <summary>
    /// Because Kind is an optional positional parameter, MediaTag("k", "v") and MediaTag("k", "v",
    /// MetadataKind.Location) are unequal. The first is also unequal to CustomProperty("k", "v"),
    /// even though all three fields match, because the record types differ.
    /// </summary>
    public sealed record MediaTag(
        string Key,
        string Value,
        MetadataKind Kind = MetadataKind.CustomProperty)
        : KeyValueProperty(Kind, Key, Value);

    public sealed record Location(string Key, string Value)
        : KeyValueProperty(MetadataKind.Location, Key, Value);

    /// <summary>
    /// This finding only marks presence, but unlike the payload-free leaves it fills the text shape
    /// with a fixed message. Consumers that print Value for every TextProperty get readable output
    /// without a special case, and every instance carries the same text and compares equal.
    /// </summary>
    public sealed record CustomUI()
        : TextProperty(MetadataKind.CustomUi, "Custom UI present");

    public sealed record VbaCode(string Value)
        : TextProperty(MetadataKind.VbaCode, Value);

    public sealed record Formula(string Value)
        : TextProperty(MetadataKind.Formula, Value);

    public sealed record DocumentVariable(string Key, string Value)
        : KeyValueProperty(MetadataKind.DocumentVariable, Key, Value);

    public sealed record Thumbnail(string Value)
        : TextProperty(MetadataKind.Thumbnail, Value);

    public sealed record OleObject(string Value)
        : TextProperty(MetadataKind.OleObject, Value);

    public sealed record InkAnnotation(string Value)
        : TextProperty(MetadataKind.InkAnnotation, Value);

    public sealed record XmlComment(string Value)
        : TextProperty(MetadataKind.XmlComment, Value);

    /// <summary>
    /// Uses the same fixed-message pattern as CustomUI, so it matches TextProperty rather than
    /// EmptyProperty.
    /// </summary>
    public sealed record CustomXml()
        : TextProperty(MetadataKind.CustomXml, "Custom XML present");

    public sealed record CreateDocumentData()
        : EmptyProperty(MetadataKind.CreateDocumentData);

    public sealed record StructuredDocumentTag()
        : EmptyProperty(MetadataKind.StructuredDocumentTag);

    public sealed record SmartTag()
        : EmptyProperty(MetadataKind.SmartTag);

    /// <summary>
    /// Presentation tags and slide tags share the key/value shape but keep separate kinds. The two
    /// sources stay distinguishable by Kind or by record type, while shape-level consumers treat
    /// them alike.
    /// </summary>
    public sealed record PresentationTag(string Key, string Value)
        : KeyValueProperty(MetadataKind.PresentationTag, Key, Value);

    public sealed record SlideTag(string Key, string Value)
        : KeyValueProperty(MetadataKind.SlideTag, Key, Value);

    public sealed record DataConnections()
        : EmptyProperty(MetadataKind.DataConnections);

    public sealed record DefinedName(string Key, string Value)
        : KeyValueProperty(MetadataKind.DefinedName, Key, Value);

    public sealed record DefinedNameComment(string Key, string Value)
        : KeyValueProperty(MetadataKind.DefinedNameComment, Key, Value);

    /// <summary>
    /// Header and Footer carry a key alongside the text, whereas the hidden-object leaves below
    /// carry a single Value. Moving a leaf between shapes changes which pattern-match arms pick it
    /// up.
    /// </summary>
    public sealed record Header(string Key, string Value)
        : KeyValueProperty(MetadataKind.Header, Key, Value);

    public sealed record Footer(string Key, string Value)
        : KeyValueProperty(MetadataKind.Footer, Key, Value);

    public sealed record HiddenObject(string Value)
        : TextProperty(MetadataKind.HiddenObject, Value);

    public sealed record HiddenColumn(string Value)
        : TextProperty(MetadataKind.HiddenColumn, Value);

    public sealed record HiddenRows(string Value)
        : TextProperty(MetadataKind.HiddenRows, Value);

    public sealed record Links(string Value)
        : TextProperty(MetadataKind.Links, Value);

    public sealed record WorksheetProperty(string Key, string Value)
        : KeyValueProperty(MetadataKind.WorksheetProperty, Key, Value);

    public sealed record HiddenSheet(string Value)
        : TextProperty(MetadataKind.HiddenSheet, Value);

    public sealed record Scenarios()
        : EmptyProperty(MetadataKind.Scenarios);

    public sealed record ScenarioComment(string Key, string Value)
        : KeyValueProperty(MetadataKind.ScenarioComment, Key, Value);

    public sealed record AlternativeText(string Key, string Value)
        : KeyValueProperty(MetadataKind.AlternativeText, Key, Value);

    public sealed record CustomViews()
        : EmptyProperty(MetadataKind.CustomViews);

    // ===== Presentation =====

    public sealed record Chart(string Value)
        : TextProperty(MetadataKind.Charts, Value);

    public sealed record Picture(string Value)
        : TextProperty(MetadataKind.Picture, Value);

    public sealed record PrinterSettings(string Value)
        : TextProperty(MetadataKind.PrinterSettings, Value);

    public sealed record Animation(string Value)
        : TextProperty(MetadataKind.Animations, Value);

    public sealed record HiddenSlide(string Value)
        : TextProperty(MetadataKind.HiddenSlide, Value);

    public sealed record UnusedMaster(string Value)
        : TextProperty(MetadataKind.UnusedMaster, Value);

    /// <summary>
    /// This shape is abstract and sits under TextProperty, so style findings still expose a Value
    /// as TextProperty entries. Consumers that ignore formatting can match TextProperty alone,
    /// while those needing formatting-specific handling test for StyleProperty first.
    /// </summary>
    public abstract record StyleProperty(MetadataKind Kind, string Value)
        : TextProperty(Kind, Value);

    public sealed record SmallText(string Value)
        : StyleProperty(MetadataKind.SmallText, Value);

    public sealed record HiddenText(string Value)
        : StyleProperty(MetadataKind.HiddenText, Value);

    public sealed record ObfuscatedText(string Value)
        : StyleProperty(MetadataKind.ObfuscatedText, Value);

    public sealed record HighlightedText(string Value)
        : StyleProperty(MetadataKind.HighlightedText, Value);

    /// <summary>
    /// Use this leaf when the kind is always CustomProperty. MediaTag can produce the same kind,
    /// but the two never compare equal, because record equality checks the type.
    /// </summary>
    public sealed record CustomProperty(string Key, string Value)
        : KeyValueProperty(MetadataKind.CustomProperty, Key, Value);

    /// <summary>
    /// Unclassified and ExtendedProperty both hold a free-form Key and Value, and only Kind and the
    /// record type separate them. Consumers that group by shape see them together with every other
    /// key/value leaf.
    /// </summary>
    public sealed record Unclassified(string Key, string Value)
        : KeyValueProperty(MetadataKind.Unclassified, Key, Value);

    /// <summary>
    /// This is the last leaf. A new finding needs a MetadataKind member plus a sealed record here
    /// that fixes it, and the shape chosen decides which consumer pattern-match arms will catch it.
    /// </summary>
    public sealed record ExtendedProperty(string Key, string Value)
        : KeyValueProperty(MetadataKind.ExtendedProperty, Key, Value);
}
