/*
 * Exposes the active redline profile's options to the settings SPA as separately keyed redline.*
 * settings, and applies the SPA's writes back to that profile. CreateSettings yields profile
 * metadata first, then one setting per option, built from getter and setter projections. Every
 * getter reads context.GetActive() at read time, and every profile write goes through
 * context.SaveActive, replacing nested records with with-expressions. ApplyUpdate routes writes by
 * key: dotted keys go to text-style sub-fields, cell*Color keys go to cell highlight colors, and
 * all other keys go to the binder's registered setting. Each enum's read mapping (enum to name)
 * and write mapping (name to enum) must use the same strings, or values will not round-trip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Profiles;
using Lornetec.Docx.Common.Settings;
using Lornetec.WebFrame.Abstractions.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Adapter between <see cref="IRedlineProfilesService"/> and the SPA's per-setting
/// invoke contract. Each profile option is mapped to its own <c>redline.*</c> key.
/// </summary>
public static class RedlineProfileSettingsSchema
{
    /// <summary>
    /// Maps each profile property name to the setting short-names it drives.
    /// Members of an enum-valued setting (e.g. <c>StyleChangeConfig</c>
    /// → four flag bits) appear multiple times under the enum's name.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string[]> s_boolSettingProps =
        new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            ["CompareBulletsAndNumberings"]     = ["compareBulletsAndNumberings"],
            ["CompareTablesOfContents"]         = ["compareTablesOfContents"],
            ["CompareImages"]                   = ["compareImages"],
            ["CompareTextBoxes"]                = ["compareTextBoxes"],
            ["CompareHeaders"]                  = ["compareHeaders"],
            ["CompareFooters"]                  = ["compareFooters"],
            ["CompareFootnotesAndEndnotes"]     = ["compareFootnotesAndEndnotes"],
            ["CompareTables"]                   = ["compareTables"],
            ["CompareWatermarks"]               = ["compareWatermarks"],
            ["CompareMathEquations"]            = ["compareMathEquations"],
            ["CompareCoverPage"]                = ["compareCoverPage"],
            ["CompareHiddenText"]               = ["compareHiddenText"],
            ["StyleChangeConfig"]               = ["styleTextStyling", "styleFontChanges", "styleLayoutChanges", "styleMiscellaneous"],
            ["MovesEnabled"]                    = ["detectMoves"],
            ["CaseSensitivity"]                 = ["caseSensitivity"],
            ["ComparisonResolution"]            = ["comparisonResolution"],
            ["CommentOption"]                   = ["commentOption"],
            ["PreserveAcceptedComments"]        = ["preserveAcceptedComments"],
            ["FlattenDynamicContent"]           = ["flattenDynamicContent"],
            ["IgnoreChangesToQuotationMarks"]   = ["ignoreQuotationMarkChanges"],
            ["IgnoreWhitespaceChanges"]         = ["ignoreWhitespaceChanges"],
            ["DeduplicateHeaderFooterChanges"]  = ["consolidateHeaderFooterChanges"],
            ["IgnoreRunnersInChangedPagesOnly"] = ["ignoreHeadersForChangedPages"],
            // Per-format option objects: each maps to its component props.
            ["ExcelRedlineSettings"]            = ["excelCompareType", "excelDetectRowChanges", "excelDetectColumnChanges", "excelDimUnchangedCells", "excelFormulaChangeNotes", "excelLimitChangesEnabled", "excelLimitChangesPerSheet"],
            ["PowerPointRedlineSettings"]       = ["pptCompareText", "pptCompareTables", "pptCompareImages", "pptCompareSpeakerNotes", "pptCompareSlideNumbers", "pptCompareGroupedShapes", "pptDimUnchanged", "pptRearrangeOverlapping", "pptShowShapeMoves"],
            // The markup scheme spans the text styles, the revised-line mark and the cell colors.
            ["RedlineMarkupScheme"]             = ["insertionStyle", "deletionStyle", "moveFromStyle", "moveToStyle", "revisedLineMark", "cellInsertColor", "cellDeleteColor", "cellMergeColor", "cellSplitColor"],
            ["DefaultAuthorOption"]             = ["defaultAuthorOption"],
            ["DefaultAuthorCustomOptionValue"]  = ["defaultAuthorCustomValue"],
            ["DefaultAuthorLauncherDropdownVisible"] = ["confirmAuthorBeforeComparing"],
        };

    /// <summary>
    /// Builds the full setting tree mounted under the <c>redline.*</c> namespace:
    /// profile metadata first, then the per-option settings group by group.
    /// </summary>
    public static IEnumerable<ISetting> CreateSettings(
        IRedlineProfilesService profilesService,
        RedlineEditorContext context,
        Func<LicensedFeatures>? features = null)
    {
        // Evaluated on every read rather than once, so a change in licensed features shows up on
        // the next fetch. When no features callback is passed, the section reports as visible.
        yield return new ReadOnlySetting<bool>(
            "redline.sectionVisible",
            () => features?.Invoke().RedlineSettingsVisible ?? true);

        // Each read rebuilds the list from the profiles service. The result is an array of
        // anonymous objects, which the settings layer serializes as a list of plain records.
        yield return new ReadOnlySetting(
            "redline.profiles",
            () => profilesService.GetProfiles()
                .Select(p => (object)new
                {
                    // id and name both carry the profile name, so redline.activeProfileId and the
                    // entries of this list share one identifier. isDefault is an ordinal string
                    // comparison against DefaultProfileName.
                    id = p.Name,
                    name = p.Name,
                    readOnly = p.ReadOnly,
                    teamName = p.TeamName,
                    isDefault = p.Name == profilesService.DefaultProfileName,
                })
                .ToArray());

        // Reads and writes ActiveProfileName on the shared editor context, which every other
        // setting in this file reads through GetActive(). Switching the profile therefore changes
        // what all of them return on their next read.
        yield return new Setting<string>(
            "redline.activeProfileId",
            "redline.selectProfile",
            () => context.ActiveProfileName,
            value =>
            {
                // A null or empty selection is ignored, and the current active profile stays in
                // place.
                if (!string.IsNullOrEmpty(value))
                    context.ActiveProfileName = value!;
            });

        // Read on every fetch, so it always reflects the currently selected profile, not the one
        // that was active when the setting was built.
        yield return new ReadOnlySetting<bool>(
            "redline.activeProfileReadOnly",
            () => context.GetActive().ReadOnly);

        // List of setting short-names currently enforced for the active profile.
        yield return new ReadOnlySetting(
            "redline.activeProfileEnforced",
            () => EnforcedStateKeys(context.GetActive()));

        // Passes through the profiles service flag unchanged on each read.
        yield return new ReadOnlySetting<bool>(
            "redline.baseAdminProfilesOnly",
            () => profilesService.BaseAdminProfilesOnlyEnabled);

        // CreateSettings is an iterator, so none of the groups below are built until the caller
        // enumerates the result. Each enumeration creates fresh setting objects over the same
        // context.
        foreach (var s in CreateBoolSettings(context))
            yield return s;
        // The four style-change bits become separate bool settings over one StyleChangeConfig
        // value.
        foreach (var s in CreateStyleChangeSettings(context))
            yield return s;
        // Despite the group name, this mixes plain bools with the three string-valued enum
        // settings.
        foreach (var s in CreateEnumSettings(context))
            yield return s;
        // Excel and PowerPoint options live in nested records on the profile, which their setters
        // replace as a whole.
        foreach (var s in CreateExcelSettings(context))
            yield return s;
        foreach (var s in CreatePowerPointSettings(context))
            yield return s;
        // Contains summaryPagePosition, which is stored in FeatureConfigurationRegistry rather
        // than in the profile, plus the default-author settings.
        foreach (var s in CreateStaticMetaSettings(context))
            yield return s;
        // The revised-line mark is writable here. The style and cell-color entries are read-only
        // and are written through ApplyUpdate instead.
        foreach (var s in CreateColorSettings(context))
            yield return s;
    }

    /// <summary>
    /// Keys of the settings that carry redline-profile state.
    /// </summary>
    public static IEnumerable<string> AllProfileSettingKeys()
    {
        // This list is written out by hand. A setting added in one of the Create* methods appears
        // here only if a matching line is added. The metadata keys sectionVisible, profiles,
        // activeProfileId and baseAdminProfilesOnly are not included.
        yield return "redline.activeProfileReadOnly";
        yield return "redline.activeProfileEnforced";
        yield return "redline.compareBulletsAndNumberings";
        yield return "redline.compareTablesOfContents";
        yield return "redline.compareImages";
        yield return "redline.compareTextBoxes";
        yield return "redline.compareHeaders";
        yield return "redline.compareFooters";
        yield return "redline.compareFootnotesAndEndnotes";
        yield return "redline.compareTables";
        yield return "redline.compareWatermarks";
        yield return "redline.compareMathEquations";
        yield return "redline.compareCoverPage";
        yield return "redline.compareHiddenText";
        yield return "redline.styleTextStyling";
        yield return "redline.styleFontChanges";
        yield return "redline.styleLayoutChanges";
        yield return "redline.styleMiscellaneous";
        yield return "redline.detectMoves";
        yield return "redline.caseSensitivity";
        yield return "redline.comparisonResolution";
        yield return "redline.commentOption";
        yield return "redline.preserveAcceptedComments";
        yield return "redline.flattenDynamicContent";
        yield return "redline.ignoreQuotationMarkChanges";
        yield return "redline.ignoreWhitespaceChanges";
        yield return "redline.consolidateHeaderFooterChanges";
        yield return "redline.ignoreHeadersForChangedPages";
        yield return "redline.excelCompareType";
        yield return "redline.excelDetectRowChanges";
        yield return "redline.excelDetectColumnChanges";
        yield return "redline.excelDimUnchangedCells";
        yield return "redline.excelFormulaChangeNotes";
        yield return "redline.excelLimitChangesEnabled";
        yield return "redline.excelLimitChangesPerSheet";
        yield return "redline.pptCompareText";
        yield return "redline.pptCompareTables";
        yield return "redline.pptCompareImages";
        yield return "redline.pptCompareSpeakerNotes";
        yield return "redline.pptCompareSlideNumbers";
        yield return "redline.pptCompareGroupedShapes";
        yield return "redline.pptDimUnchanged";
        yield return "redline.pptRearrangeOverlapping";
        yield return "redline.pptShowShapeMoves";
        yield return "redline.defaultAuthorOption";
        yield return "redline.defaultAuthorCustomValue";
        yield return "redline.confirmAuthorBeforeComparing";
        // summaryPagePosition is listed here although its value comes from
        // FeatureConfigurationRegistry rather than from the profile.
        yield return "redline.summaryPagePosition";
        yield return "redline.revisedLineMark";
        yield return "redline.insertionStyle";
        yield return "redline.deletionStyle";
        yield return "redline.moveFromStyle";
        yield return "redline.moveToStyle";
        yield return "redline.cellInsertColor";
        yield return "redline.cellDeleteColor";
        yield return "redline.cellMergeColor";
        yield return "redline.cellSplitColor";
    }

    /// <summary>
    /// Returns the short-names of settings currently enforced for <paramref name="profile"/>.
    /// When the whole profile is read-only, every schema setting is locked, so
    /// the set returned is the full key map.
    /// </summary>
    internal static string[] EnforcedStateKeys(RedlineProfileSettings profile)
    {
        // For a read-only profile, every property name in s_boolSettingProps counts as enforced.
        // Otherwise, only the names in the profile's own Enforced collection count.
        var enforced = profile.ReadOnly
            ? s_boolSettingProps.Keys
            : profile.Enforced;
        // Expands each property name into its short-names. For example, Enforced =
        // ["StyleChangeConfig", "X"] yields styleTextStyling, styleFontChanges, styleLayoutChanges
        // and styleMiscellaneous, while "X" contributes nothing because it is not in the map. The
        // result has no redline. prefix and is not de-duplicated. summaryPagePosition is not a
        // value in the map, so it never appears in this list.
        return enforced.SelectMany(name =>
            s_boolSettingProps.TryGetValue(name, out var props) ? props : Array.Empty<string>()
        ).ToArray();
    }

    /// <summary>
    /// Bool-typed settings driven by getter/setter projections over
    /// <see cref="RedlineProfileSettings"/>. Each entry creates one TS setting
    /// whose key is <c>redline.{prop}</c> and whose setter calls
    /// <see cref="RedlineEditorContext.SaveActive"/>.
    /// </summary>
    private static ISetting CreateBoolSetting(
        string prop,
        RedlineEditorContext context,
        Func<RedlineProfileSettings, bool> getter,
        Action<RedlineProfileSettings, bool> setter)
        => new Setting<bool>(
            stateKey: "redline." + prop,
            commandKey: "redline.set" + ToPascal(prop),
            getter: () => getter(context.GetActive()),
            setter: value => context.SaveActive(p => setter(p, value)));

    /// <summary>
    /// String-typed settings projected over <see cref="RedlineProfileSettings"/>;
    /// the setter calls <see cref="RedlineEditorContext.SaveActive"/>.
    /// </summary>
    private static ISetting CreateStringSetting(
        string prop,
        RedlineEditorContext context,
        Func<RedlineProfileSettings, string> getter,
        Action<RedlineProfileSettings, string> setter)
        => new Setting<string>(
            stateKey: "redline." + prop,
            commandKey: "redline.set" + ToPascal(prop),
            getter: () => getter(context.GetActive()),
            setter: value => context.SaveActive(p => setter(p, value)));

    /// <summary>
    /// Int-typed setting counterpart to <see cref="CreateStringSetting"/>,
    /// used by the per-sheet change limit on Excel.
    /// </summary>
    private static ISetting CreateIntSetting(
        string prop,
        RedlineEditorContext context,
        Func<RedlineProfileSettings, int> getter,
        Action<RedlineProfileSettings, int> setter)
        => new Setting<int>(
            stateKey: "redline." + prop,
            commandKey: "redline.set" + ToPascal(prop),
            getter: () => getter(context.GetActive()),
            setter: value => context.SaveActive(p => setter(p, value)));

    /// <summary>
    /// Upper-cases the first character of a setting name so the write method
    /// follows the <c>redline.set&lt;Pascal&gt;</c> convention
    /// (e.g. <c>setExcelDetectRowChanges</c>).
    /// </summary>
    private static string ToPascal(string s)
        => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s[1..];

    /// <summary>
    /// Twelve one-to-one bool settings whose short-names match their property names apart from the
    /// leading letter. Through CreateBoolSetting, each gets the command key redline.set plus the
    /// Pascal-cased name; for example, compareImages gets redline.setCompareImages.
    /// </summary>
    private static IEnumerable<ISetting> CreateBoolSettings(RedlineEditorContext context)
    {
        // The getter and setter lambdas receive the profile from GetActive() or SaveActive; they
        // never capture a profile instance, so they always act on whichever profile is active at
        // the time.
        yield return CreateBoolSetting("compareBulletsAndNumberings", context,
            p => p.CompareBulletsAndNumberings, (p, v) => p.CompareBulletsAndNumberings = v);
        yield return CreateBoolSetting("compareTablesOfContents", context,
            p => p.CompareTablesOfContents, (p, v) => p.CompareTablesOfContents = v);
        yield return CreateBoolSetting("compareImages", context,
            p => p.CompareImages, (p, v) => p.CompareImages = v);
        yield return CreateBoolSetting("compareTextBoxes", context,
            p => p.CompareTextBoxes, (p, v) => p.CompareTextBoxes = v);
        yield return CreateBoolSetting("compareHeaders", context,
            p => p.CompareHeaders, (p, v) => p.CompareHeaders = v);
        yield return CreateBoolSetting("compareFooters", context,
            p => p.CompareFooters, (p, v) => p.CompareFooters = v);
        yield return CreateBoolSetting("compareFootnotesAndEndnotes", context,
            p => p.CompareFootnotesAndEndnotes, (p, v) => p.CompareFootnotesAndEndnotes = v);
        yield return CreateBoolSetting("compareTables", context,
            p => p.CompareTables, (p, v) => p.CompareTables = v);
        yield return CreateBoolSetting("compareWatermarks", context,
            p => p.CompareWatermarks, (p, v) => p.CompareWatermarks = v);
        yield return CreateBoolSetting("compareMathEquations", context,
            p => p.CompareMathEquations, (p, v) => p.CompareMathEquations = v);
        yield return CreateBoolSetting("compareCoverPage", context,
            p => p.CompareCoverPage, (p, v) => p.CompareCoverPage = v);
        // compareHiddenText closes the group; its short-name must match the entry for
        // CompareHiddenText in s_boolSettingProps for enforcement reporting to include it.
        yield return CreateBoolSetting("compareHiddenText", context,
            p => p.CompareHiddenText, (p, v) => p.CompareHiddenText = v);
    }

    /// <summary>
    /// All four settings share the single StyleChangeConfig flags value. Each one reads and toggles
    /// only its own bit.
    /// </summary>
    private static IEnumerable<ISetting> CreateStyleChangeSettings(RedlineEditorContext context)
    {
        // The setter reads the current flags from the profile handed to SaveActive, so flipping
        // one bit keeps the other three as they are.
        yield return CreateBoolSetting("styleTextStyling", context,
            p => p.StyleChangeConfig.HasFlag(StyleChangeConfig.TextStyling),
            (p, v) => p.StyleChangeConfig = SetFlag(p.StyleChangeConfig, StyleChangeConfig.TextStyling, v));
        // Example: with TextStyling|FontChanges set, writing false here leaves TextStyling.
        // Writing true again restores TextStyling|FontChanges.
        yield return CreateBoolSetting("styleFontChanges", context,
            p => p.StyleChangeConfig.HasFlag(StyleChangeConfig.FontChanges),
            (p, v) => p.StyleChangeConfig = SetFlag(p.StyleChangeConfig, StyleChangeConfig.FontChanges, v));
        // Layout changes map to the StyleChangeConfig.LayoutChanges bit.
        yield return CreateBoolSetting("styleLayoutChanges", context,
            p => p.StyleChangeConfig.HasFlag(StyleChangeConfig.LayoutChanges),
            (p, v) => p.StyleChangeConfig = SetFlag(p.StyleChangeConfig, StyleChangeConfig.LayoutChanges, v));
        // Miscellaneous maps to the StyleChangeConfig.Miscellaneous bit.
        yield return CreateBoolSetting("styleMiscellaneous", context,
            p => p.StyleChangeConfig.HasFlag(StyleChangeConfig.Miscellaneous),
            (p, v) => p.StyleChangeConfig = SetFlag(p.StyleChangeConfig, StyleChangeConfig.Miscellaneous, v));
    }

    /// <summary>
    /// Sets the bit when enabled, using value | flag, and clears it otherwise, using value &amp;
    /// ~flag. Bits outside flag are untouched either way.
    /// </summary>
    private static StyleChangeConfig SetFlag(StyleChangeConfig value, StyleChangeConfig flag, bool enabled)
        => enabled ? value | flag : value & ~flag;

    private static IEnumerable<ISetting> CreateEnumSettings(RedlineEditorContext context)
    {
        // The short-name detectMoves differs from the property name MovesEnabled.
        // s_boolSettingProps holds the same pairing, so enforcement reports it under detectMoves.
        yield return CreateBoolSetting("detectMoves", context,
            p => p.MovesEnabled, (p, v) => p.MovesEnabled = v);
        // The read side treats every value other than IgnoreCase as "caseSensitive". On the write
        // side, only the exact ordinal string "ignoreCase" selects IgnoreCase, so "IgnoreCase" or
        // any unknown string stores CaseSensitive. The two trailing identity lambdas leave the
        // string value unchanged in both directions.
        yield return new Setting<string, string>(
            "redline.caseSensitivity",
            "redline.setCaseSensitivity",
            () => context.GetActive().CaseSensitivity != CaseSensitivity.IgnoreCase
                ? "caseSensitive"
                : "ignoreCase",
            v => context.SaveActive(p => p.CaseSensitivity = v == "ignoreCase"
                ? CaseSensitivity.IgnoreCase
                : CaseSensitivity.CaseSensitive),
            v => v,
            v => v);
        // Same scheme as caseSensitivity. The read side reports "characterLevel" for anything but
        // WordLevel, and the write side stores WordLevel only for the exact string "wordLevel".
        yield return new Setting<string, string>(
            "redline.comparisonResolution",
            "redline.setComparisonResolution",
            () => context.GetActive().ComparisonResolution != ComparisonResolution.WordLevel
                ? "characterLevel"
                : "wordLevel",
            v => context.SaveActive(p => p.ComparisonResolution = v == "wordLevel"
                ? ComparisonResolution.WordLevel
                : ComparisonResolution.CharacterLevel),
            v => v,
            v => v);
        // The five names must match between the two switches. An unmapped enum value reads as
        // "compare", and an unknown string writes CompareComments, so both fallbacks land on the
        // same option.
        yield return new Setting<string, string>(
            "redline.commentOption",
            "redline.setCommentOption",
            () => context.GetActive().CommentOption switch
            {
                RedlineCommentOption.CompareComments       => "compare",
                RedlineCommentOption.ShowOriginalAndModified => "showBoth",
                RedlineCommentOption.ShowOriginal         => "showOriginal",
                RedlineCommentOption.ShowModified         => "showModified",
                RedlineCommentOption.HideAll              => "hideAll",
                _                                          => "compare",
            },
            v => context.SaveActive(p => p.CommentOption = v switch
            {
                "compare"      => RedlineCommentOption.CompareComments,
                "showBoth"     => RedlineCommentOption.ShowOriginalAndModified,
                "showOriginal" => RedlineCommentOption.ShowOriginal,
                "showModified" => RedlineCommentOption.ShowModified,
                "hideAll"      => RedlineCommentOption.HideAll,
                _              => RedlineCommentOption.CompareComments,
            }),
            v => v,
            v => v);
        // The remaining entries are plain bools over one profile property each.
        yield return CreateBoolSetting("preserveAcceptedComments", context,
            p => p.PreserveAcceptedComments, (p, v) => p.PreserveAcceptedComments = v);
        yield return CreateBoolSetting("flattenDynamicContent", context,
            p => p.FlattenDynamicContent, (p, v) => p.FlattenDynamicContent = v);
        // The short-name ignoreQuotationMarkChanges maps to IgnoreChangesToQuotationMarks,
        // matching the s_boolSettingProps entry.
        yield return CreateBoolSetting("ignoreQuotationMarkChanges", context,
            p => p.IgnoreChangesToQuotationMarks, (p, v) => p.IgnoreChangesToQuotationMarks = v);
        yield return CreateBoolSetting("ignoreWhitespaceChanges", context,
            p => p.IgnoreWhitespaceChanges, (p, v) => p.IgnoreWhitespaceChanges = v);
        // The short-name consolidateHeaderFooterChanges maps to DeduplicateHeaderFooterChanges.
        yield return CreateBoolSetting("consolidateHeaderFooterChanges", context,
            p => p.DeduplicateHeaderFooterChanges, (p, v) => p.DeduplicateHeaderFooterChanges = v);
        // The short-name ignoreHeadersForChangedPages maps to IgnoreRunnersInChangedPagesOnly.
        yield return CreateBoolSetting("ignoreHeadersForChangedPages", context,
            p => p.IgnoreRunnersInChangedPagesOnly, (p, v) => p.IgnoreRunnersInChangedPagesOnly = v);
    }

    /// <summary>
    /// Every setter in this group builds a modified copy of ExcelRedlineSettings with a
    /// with-expression and assigns it back to the profile. Changing a property on the record alone
    /// would not reach the profile.
    /// </summary>
    private static IEnumerable<ISetting> CreateExcelSettings(RedlineEditorContext context)
    {
        // Excel redline settings — 7 secondary properties.
        yield return new Setting<string, string>(
            "redline.excelCompareType",
            "redline.setExcelCompareType",
            () => context.GetActive().ExcelRedlineSettings.RedlineCompareType switch
            {
                ExcelRedlineCompareType.ValuesOnly   => "valuesOnly",
                ExcelRedlineCompareType.FormulasOnly => "formulasOnly",
                _                                    => "valuesAndFormulas",
            },
            v => context.SaveActive(p =>
            {
                // The empty with-expression copies the current record, then the next line builds a
                // second copy that differs only in RedlineCompareType.
                var s = p.ExcelRedlineSettings with { };
                // Only the exact names "valuesOnly" and "formulasOnly" select those modes; any
                // other string stores ValuesAndFormulas, which is also what the read side reports
                // for unmapped values.
                s = s with { RedlineCompareType = v switch
                {
                    "valuesOnly"   => ExcelRedlineCompareType.ValuesOnly,
                    "formulasOnly" => ExcelRedlineCompareType.FormulasOnly,
                    _              => ExcelRedlineCompareType.ValuesAndFormulas,
                } };
                // Assigning the new record back is what makes the change part of the profile that
                // SaveActive saves.
                p.ExcelRedlineSettings = s;
            }),
            v => v,
            v => v);
        // The short-name excelDetectRowChanges maps to the DetectRowEdits property.
        yield return CreateBoolSetting("excelDetectRowChanges", context,
            p => p.ExcelRedlineSettings.DetectRowEdits,
            (p, v) => p.ExcelRedlineSettings = p.ExcelRedlineSettings with { DetectRowEdits = v });
        yield return CreateBoolSetting("excelDetectColumnChanges", context,
            p => p.ExcelRedlineSettings.DetectColumnEdits,
            (p, v) => p.ExcelRedlineSettings = p.ExcelRedlineSettings with { DetectColumnEdits = v });
        // excelDimUnchangedCells maps to ShowMatchesInGreyscale.
        yield return CreateBoolSetting("excelDimUnchangedCells", context,
            p => p.ExcelRedlineSettings.ShowMatchesInGreyscale,
            (p, v) => p.ExcelRedlineSettings = p.ExcelRedlineSettings with { ShowMatchesInGreyscale = v });
        yield return CreateBoolSetting("excelFormulaChangeNotes", context,
            p => p.ExcelRedlineSettings.FormulaChangeNotesVisible,
            (p, v) => p.ExcelRedlineSettings = p.ExcelRedlineSettings with { FormulaChangeNotesVisible = v });
        // This flag and excelLimitChangesPerSheet are separate settings, so toggling the flag
        // keeps the stored limit.
        yield return CreateBoolSetting("excelLimitChangesEnabled", context,
            p => p.ExcelRedlineSettings.IsExcelMaximumChangesPerSheetEnabled,
            (p, v) => p.ExcelRedlineSettings = p.ExcelRedlineSettings with { IsExcelMaximumChangesPerSheetEnabled = v });
        // The number is written to MaximumCellEditsPerSheet as received, with no clamping in this
        // method.
        yield return CreateIntSetting("excelLimitChangesPerSheet", context,
            p => p.ExcelRedlineSettings.MaximumCellEditsPerSheet,
            (p, v) => p.ExcelRedlineSettings = p.ExcelRedlineSettings with { MaximumCellEditsPerSheet = v });
    }

    /// <summary>
    /// Like the Excel group, each setter replaces the PowerPointRedlineSettings record with a copy
    /// that differs in one property.
    /// </summary>
    private static IEnumerable<ISetting> CreatePowerPointSettings(RedlineEditorContext context)
    {
        // PowerPoint redline settings — 9 secondary bools.
        yield return CreateBoolSetting("pptCompareText", context,
            p => p.PowerPointRedlineSettings.CompareText,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { CompareText = v });
        // pptCompareTables maps to the CompareTables property of the PowerPoint record.
        yield return CreateBoolSetting("pptCompareTables", context,
            p => p.PowerPointRedlineSettings.CompareTables,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { CompareTables = v });
        yield return CreateBoolSetting("pptCompareImages", context,
            p => p.PowerPointRedlineSettings.CompareImages,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { CompareImages = v });
        yield return CreateBoolSetting("pptCompareSpeakerNotes", context,
            p => p.PowerPointRedlineSettings.CompareSpeakerNotes,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { CompareSpeakerNotes = v });
        yield return CreateBoolSetting("pptCompareSlideNumbers", context,
            p => p.PowerPointRedlineSettings.CompareSlideNumbers,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { CompareSlideNumbers = v });
        // pptCompareGroupedShapes maps to CompareGroupedShapesAndSmartArt.
        yield return CreateBoolSetting("pptCompareGroupedShapes", context,
            p => p.PowerPointRedlineSettings.CompareGroupedShapesAndSmartArt,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { CompareGroupedShapesAndSmartArt = v });
        // pptDimUnchanged maps to ShowMatchesInGreyscale on the PowerPoint record, not the Excel
        // one.
        yield return CreateBoolSetting("pptDimUnchanged", context,
            p => p.PowerPointRedlineSettings.ShowMatchesInGreyscale,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { ShowMatchesInGreyscale = v });
        // pptRearrangeOverlapping maps to AutoAdjustLayoutToResolveOverlappingEdits.
        yield return CreateBoolSetting("pptRearrangeOverlapping", context,
            p => p.PowerPointRedlineSettings.AutoAdjustLayoutToResolveOverlappingEdits,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { AutoAdjustLayoutToResolveOverlappingEdits = v });
        // pptShowShapeMoves maps to ShowShapeMoves.
        yield return CreateBoolSetting("pptShowShapeMoves", context,
            p => p.PowerPointRedlineSettings.ShowShapeMoves,
            (p, v) => p.PowerPointRedlineSettings = p.PowerPointRedlineSettings with { ShowShapeMoves = v });
    }

    /// <summary>
    /// The summary page position plus the default-author picker and its
    /// custom value / "confirm before comparing" companions.
    /// </summary>
    private static IEnumerable<ISetting> CreateStaticMetaSettings(RedlineEditorContext context)
    {
        // Lives outside the RedlineProfileSettings tree but shares the
        // redline.* namespace; the setter writes straight to FeatureConfigurationRegistry.
        yield return new Setting<string, string>(
            "redline.summaryPagePosition",
            "redline.setSummaryPagePosition",
            () => FeatureConfigurationRegistry.SummaryPagePosition.Value switch
            {
                NewPagePosition.Start => "start",
                NewPagePosition.End => "end",
                NewPagePosition.Both => "both",
                _ => "skipped",
            },
            v => FeatureConfigurationRegistry.SummaryPagePosition.Value = v switch
            {
                "start" => NewPagePosition.Start,
                "end" => NewPagePosition.End,
                "both" => NewPagePosition.Both,
                _ => NewPagePosition.Skipped,
            },
            v => v,
            v => v);
        // Unmapped enum values read as "default", and unknown strings write
        // RedlineDefaultAuthorOptions.Default, so the two fallbacks agree.
        yield return new Setting<string, string>(
            "redline.defaultAuthorOption",
            "redline.setDefaultAuthorOption",
            () => context.GetActive().DefaultAuthorOption switch
            {
                RedlineDefaultAuthorOptions.LastModified      => "lastModified",
                RedlineDefaultAuthorOptions.DocumentAuthor    => "documentAuthor",
                RedlineDefaultAuthorOptions.Custom            => "custom",
                RedlineDefaultAuthorOptions.OfficeUserName    => "officeUserName",
                RedlineDefaultAuthorOptions.OfficeUserInitials => "officeUserInitials",
                _                                            => "default",
            },
            v => context.SaveActive(p => p.DefaultAuthorOption = v switch
            {
                "lastModified"      => RedlineDefaultAuthorOptions.LastModified,
                "documentAuthor"    => RedlineDefaultAuthorOptions.DocumentAuthor,
                "custom"            => RedlineDefaultAuthorOptions.Custom,
                "officeUserName"    => RedlineDefaultAuthorOptions.OfficeUserName,
                "officeUserInitials" => RedlineDefaultAuthorOptions.OfficeUserInitials,
                _                    => RedlineDefaultAuthorOptions.Default,
            }),
            v => v,
            v => v);
        // Stores the string exactly as it arrives from the typed setting; it is not checked
        // against defaultAuthorOption here.
        yield return CreateStringSetting("defaultAuthorCustomValue", context,
            p => p.DefaultAuthorCustomOptionValue,
            (p, value) => p.DefaultAuthorCustomOptionValue = value);
        // The short-name confirmAuthorBeforeComparing maps to
        // DefaultAuthorLauncherDropdownVisible, the same pairing used in s_boolSettingProps.
        yield return CreateBoolSetting("confirmAuthorBeforeComparing", context,
            p => p.DefaultAuthorLauncherDropdownVisible,
            (p, value) => p.DefaultAuthorLauncherDropdownVisible = value);
    }

    private static IEnumerable<ISetting> CreateColorSettings(RedlineEditorContext context)
    {
        // Nested with-expressions replace RevisedLine inside a copy of RedlineMarkupScheme,
        // leaving the other parts of the scheme unchanged. Values other than "left" and "right"
        // store None, matching the "none" fallback on read.
        yield return new Setting<string, string>(
            "redline.revisedLineMark",
            "redline.setRevisedLineMark",
            () => context.GetActive().RedlineMarkupScheme.RevisedLine.Mark switch
            {
                WordMarkupRevisedLineMark.Left  => "left",
                WordMarkupRevisedLineMark.Right => "right",
                _                               => "none",
            },
            v => context.SaveActive(p => p.RedlineMarkupScheme = p.RedlineMarkupScheme with
            {
                RevisedLine = p.RedlineMarkupScheme.RevisedLine with
                {
                    Mark = v switch
                    {
                        "left"  => WordMarkupRevisedLineMark.Left,
                        "right" => WordMarkupRevisedLineMark.Right,
                        _       => WordMarkupRevisedLineMark.None,
                    },
                },
            }),
            v => v,
            v => v);
        // The style settings are read-only objects built by RedlineTextStyleToValue. Writes to
        // them arrive as dotted keys such as insertionStyle.color and go through ApplyDotted.
        yield return new ReadOnlySetting(
            "redline.insertionStyle",
            () => RedlineTextStyleToValue(context.GetActive().RedlineMarkupScheme.TextInsertion));
        // Deletion style is read from RedlineMarkupScheme.TextDeletion.
        yield return new ReadOnlySetting(
            "redline.deletionStyle",
            () => RedlineTextStyleToValue(context.GetActive().RedlineMarkupScheme.TextDeletion));
        yield return new ReadOnlySetting(
            "redline.moveFromStyle",
            () => RedlineTextStyleToValue(context.GetActive().RedlineMarkupScheme.TextMoveFrom));
        // The move-to style is read from TextMoveTo; move-from, above, is read from TextMoveFrom.
        yield return new ReadOnlySetting(
            "redline.moveToStyle",
            () => RedlineTextStyleToValue(context.GetActive().RedlineMarkupScheme.TextMoveTo));
        // The color is first converted to the table palette and then named by
        // TableCellColorToName; for example, a NoHighlight palette value reads as "none". Writes
        // arrive under the same key and go through ApplyColorDotted.
        yield return new ReadOnlySetting<string>(
            "redline.cellInsertColor",
            () => TableCellColorToName(context.GetActive().RedlineMarkupScheme.CellInsert.HighlightColor.ToTablePaletteColor()));
        yield return new ReadOnlySetting<string>(
            "redline.cellDeleteColor",
            () => TableCellColorToName(context.GetActive().RedlineMarkupScheme.CellDelete.HighlightColor.ToTablePaletteColor()));
        yield return new ReadOnlySetting<string>(
            "redline.cellMergeColor",
            () => TableCellColorToName(context.GetActive().RedlineMarkupScheme.CellMerge.HighlightColor.ToTablePaletteColor()));
        // The split-cell color follows the same read path as the other three cell colors.
        yield return new ReadOnlySetting<string>(
            "redline.cellSplitColor",
            () => TableCellColorToName(context.GetActive().RedlineMarkupScheme.CellSplit.HighlightColor.ToTablePaletteColor()));
    }

    /// <summary>
    /// Renders a color as a CSS-style <c>#RRGGBB</c> string.
    /// </summary>
    private static string RgbHex(Color color)
        => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>
    /// Lower-cases the leading character of the enum member name so the result
    /// matches the SPA's per-enum constant strings ("highlightYellow",
    /// "lightOrange"). NoHighlight on table cells collapses to "none".
    /// </summary>
    private static string TableCellColorToName<TEnum>(TEnum value) where TEnum : Enum
        => value.ToString() switch
        {
            "NoHighlight" when typeof(TEnum) == typeof(TableCellColorPalette) => "none",
            { Length: > 0 } s => char.ToLowerInvariant(s[0]) + s[1..],
            var s => s,
        };

    /// <summary>
    /// Bundles a <see cref="RedlineTextStyle"/> into the wire shape the SPA's
    /// per-style setting value projection expects — five fields: color,
    /// highlight, emphasis, underline and strikethrough.
    /// </summary>
    private static object RedlineTextStyleToValue(RedlineTextStyle style)
        => new
        {
            color = style.TextColor.HasValue ? TableCellColorToName(style.TextColor.Value.ToTextPaletteColor()) : "auto",
            highlight = style.HighlightColour.HasValue ? TableCellColorToName(style.HighlightColour.Value.ToTablePaletteColor()) : "none",
            emphasis = style.Emphasis switch
            {
                TextEmphasis.Bold => "bold",
                TextEmphasis.Italic => "italic",
                (TextEmphasis.Bold | TextEmphasis.Italic) => "boldItalic",
                _ => "none",
            },
            underline = style.Underline switch
            {
                UnderlineStyle.SingleLine => "single",
                UnderlineStyle.DoubleLine => "double",
                UnderlineStyle.Thick => "thick",
                _ => "none",
            },
            strikethrough = style.Strikethrough switch
            {
                StrikethroughStyle.SingleLine => "single",
                StrikethroughStyle.DoubleLine => "double",
                _ => "none",
            },
        };

    /// <summary>
    /// Applies a key-specific write coming off the SPA. Returns the registry key
    /// the write surfaces under, or <c>null</c> if the key did not resolve to a
    /// registered schema entry.
    /// </summary>
    /// <remarks>
    /// The key is either plain <c>key</c> or dotted <c>element.field</c>; the dotted
    /// form targets a sub-field of a markup text style (e.g. <c>insertionStyle.color</c>).
    /// </remarks>
    public static string? ApplyUpdate(
        string key,
        JToken? value,
        RedlineEditorContext ctx,
        SettingsBinder binder)
    {
        // A null or empty key writes nothing and reports no key to refresh.
        if (string.IsNullOrEmpty(key)) return null;

        // Dotted form — compound property writer.
        if (key.Contains('.'))
        {
            // The dotted check comes first, so a key like cellInsertColor.x is treated as a style
            // sub-field write, not as a cell color.
            ApplyDotted(key, value, ctx);
            // Notify against the top-level key so the SPA's binding to
            // `redline.<topKey>` re-fetches.
            var top = key.Split('.')[0];
            // Example: insertionStyle.color returns redline.insertionStyle. A key with more than
            // one dot still returns its first segment here, even though ApplyDotted writes nothing
            // for it.
            return "redline." + top;
        }

        // Cell color keys (e.g. `cellInsertColor`) are read-only settings, so
        // route their writes to the matching table-cell markup directly.
        if (key.StartsWith("cell", StringComparison.Ordinal) && key.EndsWith("Color", StringComparison.Ordinal))
        {
            // Any key of the form cell…Color reaches this branch. ApplyColorDotted leaves the
            // scheme unchanged for names other than the four cell keys, and this method still
            // returns that key.
            ApplyColorDotted(key, value, ctx);
            // The returned key is the cell setting's own key, which the caller uses to re-fetch
            // the read-only color.
            return "redline." + key;
        }

        // Single-key bool / int / string setting — registered with the binder.
        var fullKey = "redline." + key;
        // Bools, ints, strings and the enum-as-string settings all resolve here, through the
        // binder's registry of settings keyed by full key.
        if (binder.TryGetSetting(fullKey, out var setting) && setting is not null)
        {
            // SetValueFromJson takes a JSON string; the SPA writer hands us a
            // decoded JToken, so re-serialize it for the typed parser.
            var jsonText = value?.ToString(Newtonsoft.Json.Formatting.None);
            // A null token becomes a null JSON text here, and how that is handled is left to the
            // typed setting. A rejected value leaves the stored one, which the caller pushes back.
            try
            {
                // ToString(Formatting.None) produces JSON text, so a string value arrives quoted,
                // for example "\"valuesOnly\"", and true arrives as true. A null token passes
                // null.
                setting.SetValueFromJson(jsonText);
            }
            catch (Exception)
            {
            }
            // The full key is returned whether or not the typed setter accepted the value.
            return fullKey;
        }

        // A key that is not dotted, not a cell color and not registered with the binder has no
        // effect.
        return null;
    }

    /// <summary>
    /// Handles <c>{element}.{subField}</c> writes. The first segment is one of
    /// the four markup text styles (insertionStyle/deletionStyle/moveFromStyle/
    /// moveToStyle) and the second is a sub-field name
    /// (color/highlight/emphasis/underline/strikethrough).
    /// </summary>
    private static void ApplyDotted(string key, JToken? value, RedlineEditorContext ctx)
    {
        // Only exactly two segments are handled; any other count returns without calling
        // SaveActive.
        var parts = key.Split('.');
        if (parts.Length != 2) return;
        var element = parts[0];
        var field = parts[1];

        // The whole change happens inside one SaveActive callback, so the scheme is read and
        // replaced on the profile that SaveActive supplies.
        ctx.SaveActive(p =>
        {
            var scheme = p.RedlineMarkupScheme;
            // An unknown element name keeps the same scheme, though SaveActive is still called.
            // Each known element replaces only its own text style.
            p.RedlineMarkupScheme = element switch
            {
                "insertionStyle"  => scheme with { TextInsertion = ApplyTextStyleSubField(scheme.TextInsertion, field, value) },
                "deletionStyle"   => scheme with { TextDeletion = ApplyTextStyleSubField(scheme.TextDeletion, field, value) },
                "moveFromStyle"   => scheme with { TextMoveFrom = ApplyTextStyleSubField(scheme.TextMoveFrom, field, value) },
                "moveToStyle"     => scheme with { TextMoveTo = ApplyTextStyleSubField(scheme.TextMoveTo, field, value) },
                _                  => scheme,
            };
        });
    }

    /// <summary>
    /// Applies a per-color write (<c>cellInsertColor</c> / <c>cellDeleteColor</c>
    /// / <c>cellMergeColor</c> / <c>cellSplitColor</c>) — the value carries a
    /// colour name ("highlightBlue"); "none" or an unknown name falls back to the
    /// no-highlight colour. Each key targets the matching <c>CellMarkup</c> highlight.
    /// </summary>
    private static void ApplyColorDotted(string key, JToken? value, RedlineEditorContext ctx)
    {
        // Plain ToString() is used here, unlike the JSON text in ApplyUpdate, so a string token
        // yields its bare value, for example highlightBlue without quotes.
        string? name = value is not null ? value.ToString() : null;
        // Null, "none" and names that do not parse all resolve to the NoHighlight palette color,
        // never to null.
        var parsed = TableCellColorPaletteFromName(name) ?? TableCellColorPalette.NoHighlight.ToHighlightColor();
        ctx.SaveActive(p =>
        {
            var scheme = p.RedlineMarkupScheme;
            // Each cell key replaces only that cell markup's HighlightColor, inside a copy of the
            // scheme. Any other key keeps the scheme unchanged.
            p.RedlineMarkupScheme = key switch
            {
                "cellInsertColor" => scheme with { CellInsert = scheme.CellInsert with { HighlightColor = parsed } },
                "cellDeleteColor" => scheme with { CellDelete = scheme.CellDelete with { HighlightColor = parsed } },
                "cellMergeColor"  => scheme with { CellMerge = scheme.CellMerge with { HighlightColor = parsed } },
                "cellSplitColor"  => scheme with { CellSplit = scheme.CellSplit with { HighlightColor = parsed } },
                _                  => scheme,
            };
        });
    }

    /// <summary>
    /// Returns a copy of the style with one sub-field replaced. An unknown field name returns the
    /// style unchanged.
    /// </summary>
    private static RedlineTextStyle ApplyTextStyleSubField(RedlineTextStyle style, string field, JToken? value)
    {
        // A null token gives a null string. The parsers below turn that into an auto text color,
        // no highlight, or None emphasis, underline or strikethrough, so sending null clears the
        // sub-field.
        var s = value?.ToString();
        return field switch
        {
            "color"         => style with { TextColor = TextColorPaletteFromName(s) },
            "highlight"     => style with { HighlightColour = TableCellColorPaletteFromName(s) },
            "emphasis"      => style with { Emphasis = TextEmphasisFromName(s) },
            "underline"     => style with { Underline = UnderlineStyleFromName(s) },
            "strikethrough" => style with { Strikethrough = StrikethroughStyleFromName(s) },
            _               => style,
        };
    }

    // --- Reverse parsers (name -> enum / nullable color) ------------------

    private static Color? TextColorPaletteFromName(string? name)
    {
        // Empty and "auto" both mean no explicit color, which RedlineTextStyleToValue reads back
        // as "auto".
        if (string.IsNullOrEmpty(name) || name == "auto") return null;
        // The first letter is upper-cased before parsing, for example highlightYellow becomes
        // HighlightYellow. Parsing ignores case, and a name that does not parse returns null,
        // which is the same as auto.
        return Enum.TryParse<TextColorPalette>(char.ToUpperInvariant(name[0]) + name[1..], ignoreCase: true, out var parsed)
            ? parsed.ToColor()
            : null;
    }

    private static Color? TableCellColorPaletteFromName(string? name)
    {
        // Empty and "none" return null, which means no highlight on a text style. ApplyColorDotted
        // replaces null with the NoHighlight color.
        if (string.IsNullOrEmpty(name) || name == "none") return null;
        // Parses the name the same way as text colors, but against TableCellColorPalette, and
        // converts a match with ToHighlightColor.
        return Enum.TryParse<TableCellColorPalette>(char.ToUpperInvariant(name[0]) + name[1..], ignoreCase: true, out var parsed)
            ? parsed.ToHighlightColor()
            : null;
    }

    /// <summary>
    /// Inverse of the emphasis switch in RedlineTextStyleToValue; "boldItalic" combines both flags,
    /// and any other string clears emphasis.
    /// </summary>
    private static TextEmphasis TextEmphasisFromName(string? name) => name switch
    {
        "bold"       => TextEmphasis.Bold,
        "italic"     => TextEmphasis.Italic,
        "boldItalic" => (TextEmphasis.Bold | TextEmphasis.Italic),
        _            => TextEmphasis.None,
    };

    /// <summary>
    /// Inverse of the underline mapping on read. Unknown names, including null, give
    /// UnderlineStyle.None.
    /// </summary>
    private static UnderlineStyle UnderlineStyleFromName(string? name) => name switch
    {
        "single" => UnderlineStyle.SingleLine,
        "double" => UnderlineStyle.DoubleLine,
        "thick"  => UnderlineStyle.Thick,
        _        => UnderlineStyle.None,
    };

    /// <summary>
    /// Only single and double strikethrough exist. Any other name, including "thick", gives
    /// StrikethroughStyle.None.
    /// </summary>
    private static StrikethroughStyle StrikethroughStyleFromName(string? name) => name switch
    {
        "single" => StrikethroughStyle.SingleLine,
        "double" => StrikethroughStyle.DoubleLine,
        _        => StrikethroughStyle.None,
    };
}
