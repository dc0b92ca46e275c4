/*
 * Converts between the E-prefixed enums and their host counterparts for log levels, view types,
 * legacy change kinds, underline, strikethrough and change list visibility. Each pairing is a
 * static EnumMapper filled by a collection initializer, and its Add calls fill both lookup
 * directions. The ToHost and ToBundle extensions only read that mapper, so the receiver's enum
 * type picks the overload. A value absent from a table throws KeyNotFoundException in either
 * direction.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Viewer;
using ElraVan.WebHost;
using Lornetec.Docx.Common.Settings;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.CompareSelector;

public static class FEBundleEnumMappings
{
    /// <summary>
    /// Only three log levels are paired, so any other LogLevel passed to ToBundle throws;
    /// ELogLevel.Log maps to Info.
    /// </summary>
    private static readonly EnumMapper<ELogLevel, LogLevel> LogLevelMappings = new()
    {
        {ELogLevel.Error, LogLevel.Error},
        {ELogLevel.LogFatal, LogLevel.Fatal},
        {ELogLevel.Log, LogLevel.Info}
    };

    /// <summary>
    /// Each view type pairs with the host mode of the same name; a new view type must be added here
    /// before ToHost or ToBundle accept it.
    /// </summary>
    private static readonly EnumMapper<EViewType, ViewerViewMode> ViewTypeMappings = new()
    {
        {EViewType.SingleDocument, ViewerViewMode.SingleDocument},
        {EViewType.SideBySide, ViewerViewMode.SideBySide},
        {EViewType.Inline, ViewerViewMode.Inline},
        {EViewType.ThreePane, ViewerViewMode.ThreePane},
        {EViewType.WorkbookInline, ViewerViewMode.WorkbookInline},
        {EViewType.SlidesInline, ViewerViewMode.SlidesInline},
    };
    
    /// <summary>
    /// The names differ here: ContentAndStyles pairs with Both and ContentOnly with Change.
    /// </summary>
    private static readonly EnumMapper<ELegacyVisibleOperationsKindCustomization, ViewerChangesType> LegacyKindMappings = new()
    {
        {ELegacyVisibleOperationsKindCustomization.ContentAndStyles, ViewerChangesType.Both},
        {ELegacyVisibleOperationsKindCustomization.ContentOnly, ViewerChangesType.Change}
    };

    private static readonly EnumMapper<EInlineMarkupSchemeTextStyleUnderline, UnderlineStyle> UnderlineMarkupMappings = new()
    {
        {EInlineMarkupSchemeTextStyleUnderline.None, UnderlineStyle.None},
        {EInlineMarkupSchemeTextStyleUnderline.SingleLine, UnderlineStyle.SingleLine},
        {EInlineMarkupSchemeTextStyleUnderline.DoubleLine, UnderlineStyle.DoubleLine},
        {EInlineMarkupSchemeTextStyleUnderline.Thick, UnderlineStyle.Thick}
    };
    
    /// <summary>
    /// Strikethrough has three pairs, with no Thick entry unlike the underline table.
    /// </summary>
    private static readonly EnumMapper<EInlineMarkupSchemeTextStyleStrikethrough, StrikethroughStyle> StrikethroughMarkupMappings = new()
    {
        {EInlineMarkupSchemeTextStyleStrikethrough.None, StrikethroughStyle.None},
        {EInlineMarkupSchemeTextStyleStrikethrough.SingleLine, StrikethroughStyle.SingleLine},
        {EInlineMarkupSchemeTextStyleStrikethrough.DoubleLine, StrikethroughStyle.DoubleLine}
    };
    
    /// <summary>
    /// Visible pairs with Shown and Remembered with RememberBetweenComparisons.
    /// </summary>
    private static readonly EnumMapper<EChangeListVisibility, ChangeListVisibilityType> ChangeListStateMappings = new()
    {
        {EChangeListVisibility.Visible, ChangeListVisibilityType.Shown},
        {EChangeListVisibility.Hidden, ChangeListVisibilityType.Hidden},
        {EChangeListVisibility.Remembered, ChangeListVisibilityType.RememberBetweenComparisons}
    };

    /// <summary>
    /// If one host value were added twice with different bundle values, the later Add would win in
    /// ToBundle, because Add assigns through the dictionary indexer.
    /// </summary>
    public static LogLevel ToHost(this ELogLevel logLevel) => LogLevelMappings.ToHost(logLevel);

    public static ELogLevel ToBundle(this LogLevel logLevel) => LogLevelMappings.ToBundle(logLevel);

    public static ViewerViewMode ToHost(this EViewType viewMode) => ViewTypeMappings.ToHost(viewMode);
    
    public static EViewType ToBundle(this ViewerViewMode viewMode) => ViewTypeMappings.ToBundle(viewMode);

    public static ViewerChangesType ToHost(this ELegacyVisibleOperationsKindCustomization changesType) => LegacyKindMappings.ToHost(changesType);

    public static ELegacyVisibleOperationsKindCustomization ToBundle(this ViewerChangesType changesType) => LegacyKindMappings.ToBundle(changesType);
    
    public static UnderlineStyle ToHost(this EInlineMarkupSchemeTextStyleUnderline underline) => UnderlineMarkupMappings.ToHost(underline);

    public static EInlineMarkupSchemeTextStyleUnderline ToBundle(this UnderlineStyle underline) => UnderlineMarkupMappings.ToBundle(underline);
    
    public static StrikethroughStyle ToHost(this EInlineMarkupSchemeTextStyleStrikethrough strikethrough) => StrikethroughMarkupMappings.ToHost(strikethrough);

    public static EInlineMarkupSchemeTextStyleStrikethrough ToBundle(this StrikethroughStyle strikethrough) => StrikethroughMarkupMappings.ToBundle(strikethrough);
    
    public static ChangeListVisibilityType ToHost(this EChangeListVisibility changeListState) => ChangeListStateMappings.ToHost(changeListState);

    public static EChangeListVisibility ToBundle(this ChangeListVisibilityType changeListState) => ChangeListStateMappings.ToBundle(changeListState);
}
