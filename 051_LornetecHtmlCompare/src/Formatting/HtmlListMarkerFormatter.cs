/*
 * Builds and restyles the list-marker runs that prefix redlined HTML paragraphs. Each marker is
 * put at the front of its paragraph together with a tab run made of non-breaking spaces. Deleted
 * and inserted markers get a text colour one step off the redline colours, and
 * HasListMarkerRevision and FindListMarkersFormattedAsText later find them by matching that RGB
 * value. Marker fonts are copied from the paragraph's own text or, failing that, from neighbouring
 * list items at the same level. RestyleEditorMarkers swaps plain redline styles for marker styles
 * on runs flagged as list markers, and for EmailBodyClassic it also adds tab stops and tab-styled
 * whitespace runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using ColorExtensions = Lornetec.Utilities.NetStandard.Extensions.ColorExtensions;

namespace Lornetec.Html.Compare.Formatting;

internal sealed class HtmlListMarkerFormatter
{
    private readonly RedlineSettings redlineSettings;
    private readonly LayoutOptimisation layoutOptimisation;

    // Marker styles use a colour one step off the redline colour so that markers can be recognised later.
    private readonly RedlineTextStyle textDeletionMarker;
    private readonly RedlineTextStyle textInsertionMarker;

    /// <summary>
    /// Default property set used by WearFirstRunFont when the caller passes none.
    /// </summary>
    private static readonly string[] FontProperties = { "font-family", "font-size", "font-weight", "font-style" };
    internal static readonly string[] NumberFontProperties = { "font-family", "font-size" };
    /// <summary>
    /// GetTabNbspValue reads this attribute as a count of non-breaking spaces, and
    /// RestyleEditorMarkers strips it from every element in the body.
    /// </summary>
    public const string TabNbspAttribute = "data-tab-nbsp";
    /// <summary>
    /// Two spaces are the tab width for TaskPane and EmailBodyNew; the four-space variant below is
    /// used for EmailBodyClassic.
    /// </summary>
    private static readonly string _tabNbsp = new string('\u00A0', 2);
    private static readonly string _altTabNbsp = new string('\u00A0', 4);

    public HtmlListMarkerFormatter(RedlineSettings redlineSettings, LayoutOptimisation layoutOptimisation)
    {
        this.redlineSettings = redlineSettings;
        this.layoutOptimisation = layoutOptimisation;
        // Both redline settings must carry a TextColor, because calling .Value on an empty
        // nullable throws here, in the constructor.
        this.textDeletionMarker =
            redlineSettings.TextDeletion with { TextColor = redlineSettings.TextDeletion.TextColor!.Value.Decrement() };
        this.textInsertionMarker =
            redlineSettings.TextInsertion with { TextColor = redlineSettings.TextInsertion.TextColor!.Value.Increment() };
    }

    /// <summary>
    /// The marker gets the marker colour, while its tab gets the plain deletion style, so colour
    /// detection later picks out only the marker run.
    /// </summary>
    public void AddDeletedListMarkerText(HtmlParagraph paragraph, string markerText)
    {
        var marker = new HtmlTextElement
        {
            Value = markerText,
            ChangeType = ChangeType.Deleted,
        };
        marker.AddStyle(textDeletionMarker);

        WearFirstRunFont(paragraph, marker);
        var tab = GetTab(paragraph);
        tab.ChangeType = ChangeType.Deleted;
        tab.AddStyle(redlineSettings.TextDeletion);
        paragraph.AddFirst(marker, tab);
    }

    public void AddInsertedListMarkerText(HtmlParagraph paragraph, string markerText)
    {
        var marker = new HtmlTextElement
        {
            Value = markerText,
            ChangeType = ChangeType.Inserted,
        };
        marker.AddStyle(textInsertionMarker);

        WearFirstRunFont(paragraph, marker);
        var tab = GetTab(paragraph);
        tab.ChangeType = ChangeType.Inserted;
        tab.AddStyle(redlineSettings.TextInsertion);
        paragraph.AddFirst(marker, tab);
    }

    /// <summary>
    /// Unchanged markers get no redline style, and their tab keeps its default change type.
    /// </summary>
    public void AddUnchangedListMarkerText(HtmlParagraph paragraph, string markerText)
    {
        var marker = new HtmlTextElement
        {
            Value = markerText,
            ChangeType = ChangeType.Unchanged,
        };
        WearFirstRunFont(paragraph, marker);
        paragraph.AddFirst(marker, GetTab(paragraph));
    }

    /// <summary>
    /// Both old and new markers are added, but the tab gets neither a change type nor a redline
    /// style, only the font settings from ApplyTabStyle.
    /// </summary>
    public void AddChangedListMarkerText(HtmlParagraph paragraph, string oldMarkerText, string newMarkerText)
    {
        var oldMarker = new HtmlTextElement
        {
            Value = oldMarkerText,
            ChangeType = ChangeType.Deleted,
        };
        oldMarker.AddStyle(textDeletionMarker);
        var newMarker = new HtmlTextElement
        {
            Value = newMarkerText,
            ChangeType = ChangeType.Inserted,
        };
        newMarker.AddStyle(textInsertionMarker);
        WearFirstRunFont(paragraph, oldMarker);
        WearFirstRunFont(paragraph, newMarker);
        var tab = GetTab(paragraph);
        paragraph.AddFirst(oldMarker, newMarker, tab);
    }

    // Copy applicable font/size styling information from text in the paragraph to the marker's run.
    // Existing values of these properties on the marker are replaced to avoid duplicates.
    internal static void WearFirstRunFont(HtmlParagraph paragraph, HtmlElement marker, string[]? properties = null)
    {
        properties ??= FontProperties;
        // if the paragraph itself has text, take the font from it
        if (HasValue(paragraph))
        {
            // The source run is the first non-sentinel run even if that run holds only whitespace,
            // since HasValue only needs some run to have text. The result is ignored, so no
            // neighbour is consulted here.
            CopyFontResetOriginal(paragraph, marker, properties);
            return;
        }

        // Since we won't really know which element a DOCX renderer will choose to take numbering font from,
        // we try the list items of the same level in the same list, closest in front first, then behind.
        foreach (var listItem in NumberingParagraphs(paragraph))
        {
            if (HasValue(listItem))
            {
                if (CopyFontResetOriginal(listItem, marker, properties))
                    break;
            }
        }
    }

    /// <summary>
    /// Sentinel-shaped runs are ignored, so a paragraph holding only sentinel runs counts as empty.
    /// </summary>
    private static bool HasValue(HtmlParagraph paragraph) =>
        paragraph.Descendants<HtmlTextElement>().Any(run => !HtmlParagraphMetadataManager.IsSentinelShaped(run) && HasText(run.Value));

    private static bool HasText(string? text) =>
        !string.IsNullOrWhiteSpace(text?.Replace("&nbsp;", string.Empty).Replace('\u00A0', ' '));

    /// <summary>
    /// Returns true only when some property was found on the run or on one of its enclosing spans.
    /// </summary>
    private static bool CopyFontResetOriginal(HtmlParagraph paragraph, HtmlElement marker, string[] properties)
    {
        var runWithValue = paragraph.Descendants<HtmlTextElement>()
            .FirstOrDefault(run => !HtmlParagraphMetadataManager.IsSentinelShaped(run));
        if (runWithValue is null)
            return false;
        var foundAny = false;
        foreach (var style in properties)
        {
            if (CopyStyleByKey(runWithValue, style) is { } styleValue)
            {
                SetAndPopStyle(marker, style, styleValue);
                foundAny = true;
            }
        }

        return foundAny;
    }

    /// <summary>
    /// Siblings are snapshotted once, and the method yields lazily: first backward from the
    /// paragraph, then forward, each direction stopping at the first sibling that isn't part of a
    /// continuous list. For example, with siblings [A L1, B L2, P L1, C L1, D non-list], it yields
    /// A, then C.
    /// </summary>
    private static IEnumerable<HtmlParagraph> NumberingParagraphs(HtmlParagraph paragraph)
    {
        if (paragraph.Parent?.Elements().ToList() is not { } siblings)
            yield break;
        var paragraphIndex = siblings.IndexOf(paragraph);
        if (paragraphIndex < 0)
            yield break;
        var level = GetListLevel(paragraph);
        for (var i = paragraphIndex - 1; i >= 0 && IsContinuousList(siblings[i]); i--)
        {
            if (GetListLevel(siblings[i]) != level)
                continue;
            // The cast holds because IsContinuousList returns true only for HtmlParagraph
            // instances.
            yield return (HtmlParagraph)siblings[i];
        }

        for (var i = paragraphIndex + 1; i < siblings.Count && IsContinuousList(siblings[i]); i++)
        {
            if (GetListLevel(siblings[i]) != level)
                continue;
            yield return (HtmlParagraph)siblings[i];
        }
    }

    /// <summary>
    /// List items use their marker level; other elements use a parsed data-level attribute;
    /// anything else counts as level 0.
    /// </summary>
    private static int GetListLevel(HtmlElement? t)
    {
        if (t is HtmlParagraph { IsListItem: true } paragraph)
            return paragraph.ListMarker.Level;
        return int.TryParse(t?.Attributes?["data-level"], out var level) ? level : 0;
    }

    private static bool IsContinuousList(HtmlElement? t)
    {
        // A non-list paragraph continues the list only if it has both a text-indent style and a
        // data-level attribute.
        if (t is HtmlParagraph { IsListItem: false } paragraph)
        {
            var level = paragraph.Style.GetValue("text-indent") is not null
                        && paragraph.Attributes?["data-level"] is not null;
            return level;
        }

        return t is HtmlParagraph { IsListItem: true };
    }

    // Find the text value of a style on a given run or one of its enclosing spans
    private static string? CopyStyleByKey(HtmlTextElement run, string key)
    {
        // A value on the run itself wins over any enclosing span; spans are checked in the order
        // Ancestors returns them.
        var d = run.Style.GetValue(key);
        if (d is not null)
            return d;
        foreach (var span in run.Ancestors<HtmlSpan>())
        {
            d = span.Style.GetValue(key);
            if (d is not null)
                return d;
        }

        return null;
    }

    /// <summary>
    /// Only deleted and inserted markers carry a marker style to remove; unchanged markers are just
    /// marked as matched.
    /// </summary>
    public void MakeMarkerPlain(HtmlTextElement marker)
    {
        switch (marker.ChangeType)
        {
            case ChangeType.Deleted:
                marker.PopStyle(textDeletionMarker);
                break;
            case ChangeType.Inserted:
                marker.PopStyle(textInsertionMarker);
                break;
        }

        marker.SetMatched();
    }

    /// <summary>
    /// Re-styles the list markers of the document with the list marker redline styles instead of the plain
    /// redline styles and, for classic email bodies, lays out their tabs with tab stops.
    /// </summary>
    public void RestyleEditorMarkers(HtmlDocument document)
    {
        // A set, so a paragraph holding several markers gets its tab layout applied once.
        var paragraphsWithMarkers = new HashSet<HtmlParagraph>();

        // Stripped first so the attribute doesn't remain in the restyled document.
        RemoveTabNbspAttributes(document);
        foreach (var marker in document.Body.Descendants<HtmlTextElement>().ToList())
        {
            // Runs that have this attribute but no data-list-marker lose their layout. They can
            // still be restyled below, because IsListMarker also checks enclosing spans.
            if (marker.Attributes?["data-marker-box"] is not null && marker.Attributes["data-list-marker"] is null)
            {
                // Editor list number layout convention cannot be properly converted without list styles defined, so
                // we are just removing layouting from list numbers so they won't end up mimicking an incomplete version of it.
                marker.Style.PopValue("display");
                marker.Style.PopValue("min-width");
                marker.Style.PopValue("text-indent");
                marker.Style.PopValue("text-align");
                marker.Attributes.Remove("data-marker-box");
            }

            if (!IsListMarker(marker))
                continue;

            // Swapping the plain redline colour for the offset marker colour is what lets later
            // RGB matching recognise these runs as markers.
            switch (marker.ChangeType)
            {
                case ChangeType.Deleted:
                    marker.PopStyle(redlineSettings.TextDeletion);
                    marker.AddStyle(textDeletionMarker);
                    break;
                case ChangeType.Inserted:
                    marker.PopStyle(redlineSettings.TextInsertion);
                    marker.AddStyle(textInsertionMarker);
                    break;
            }

            var paragraph = marker.Ancestors<HtmlParagraph>().FirstOrDefault();
            if (paragraph is not null)
                paragraphsWithMarkers.Add(paragraph);
        }


        // Other layouts stop after restyling, with no tab stops added.
        if (layoutOptimisation == LayoutOptimisation.EmailBodyClassic)
        {
            foreach (var paragraph in paragraphsWithMarkers)
            {
                // data-marker-column takes precedence; otherwise a margin-left that parses to
                // points is used, so "36pt" gives "list 36pt".
                if ((paragraph.Attributes?["data-marker-column"] ?? FindMarginOverride(paragraph)) is { } column)
                    paragraph.Style.AddValue("tab-stops", "list " + column);
                // Only the first run of two or more non-breaking spaces is replaced. A run longer
                // than two keeps its text, while an exactly two-space run becomes four.
                if (paragraph.Descendants<HtmlTextElement>().FirstOrDefault(IsAltMarker) is { } altMarkerRun)
                {
                    // Replace the whitespace marker with a tab-styled run so its width doesn't depend on the surrounding style.
                    var altMarker = altMarkerRun.Clone(altMarkerRun.Value.Length > 2 ? altMarkerRun.Value : _altTabNbsp);
                    ApplyTabStyle(altMarker);
                    altMarkerRun.ReplaceWith(altMarker);
                }
            }

            return;

            static bool IsAltMarker(HtmlTextElement run) =>
                run.Value.Length >= 2 && run.Value.All(c => c == '\u00a0');
        }
    }

    private static void RemoveTabNbspAttributes(HtmlDocument document)
    {
        foreach (var run in document.Body.Descendants().ToList())
            run.Attributes?.Remove(TabNbspAttribute);
    }

    /// <summary>
    /// The parsed value is discarded; the raw margin string is returned only once it is known to
    /// parse.
    /// </summary>
    private static string? FindMarginOverride(HtmlParagraph paragraph)
        => paragraph.Style.GetValue("margin-left") is { } margin
           && HtmlListMarginFormatter.TryParseMarginToPt(margin, out _)
            ? margin
            : null;


    /// <summary>
    /// A run counts as a marker if it carries data-list-marker itself or if any enclosing span
    /// does.
    /// </summary>
    private static bool IsListMarker(HtmlTextElement run) => run switch
    {
        { Attributes: {} attributes } when attributes["data-list-marker"] is not null => true,
        _ => run.Ancestors<HtmlSpan>().Any(span => span.Attributes?["data-list-marker"] is not null),
    };

    public HtmlTextElement GetTab(HtmlParagraph paragraph)
    {
        var tab = new HtmlTextElement
        {
            Value = GetTabNbspValue(paragraph),
        };
        ApplyTabStyle(tab);
        return tab;
    }

    /// <summary>
    /// NumberStyles.None accepts digits only, with no sign or whitespace. The count is clamped, so
    /// "1" gives 2 spaces and "100" gives 60. Unparseable values fall back to the layout default,
    /// and an unlisted layout throws.
    /// </summary>
    private string GetTabNbspValue(HtmlParagraph paragraph) =>
        int.TryParse(paragraph.Attributes[TabNbspAttribute], NumberStyles.None, CultureInfo.InvariantCulture, out var count)
            ? new string('\u00A0', Math.Clamp(count, 2, 60))
            : layoutOptimisation switch
            {
                LayoutOptimisation.TaskPane or LayoutOptimisation.EmailBodyNew => _tabNbsp,
                LayoutOptimisation.EmailBodyClassic => _altTabNbsp,
                _ => throw new InvalidCaseException(layoutOptimisation),
            };

    /// <summary>
    /// The fixed small font makes the tab's width depend on its space count rather than on the
    /// surrounding text style.
    /// </summary>
    private void ApplyTabStyle(HtmlTextElement run)
    {
        SetAndPopStyle(run, "font-size", "7.0pt");
        SetAndPopStyle(run, "font-family", "'Times New Roman'");
        if (layoutOptimisation == LayoutOptimisation.EmailBodyClassic)
            SetAndPopStyle(run, "mso-tab-count", "1");
    }

    /// <summary>
    /// The empty loop keeps popping until PopValue returns false, so every existing copy of the key
    /// is removed before the single new value is added.
    /// </summary>
    private static void SetAndPopStyle(HtmlElement element, string key, string value)
    {
        // Remove duplicate keys which may or may not exist in the style.
        do
        {
        } while (element.Style.PopValue(key));

        element.Style.AddValue(key, value);
    }

    public bool HasListMarkerRevision(HtmlParagraph paragraph) =>
        paragraph.Descendants<HtmlTextElement>().Any(IsListMarkerRevision);

    // A run has the font colour of a deleted or inserted list marker
    private bool IsListMarkerRevision(HtmlTextElement run)
    {
        if (run.Style.GetFontColor() is { } color)
            return color.IsSameRgb(textDeletionMarker.TextColor!.Value)
                   || color.IsSameRgb(textInsertionMarker.TextColor!.Value);
        return false;
    }

    /// <summary>
    /// Scans only direct child runs from the start. Leading runs in a marker colour get their
    /// change type set, and a later run of the same colour replaces an earlier one in the result.
    /// The first non-marker run ends the scan: if markers were found, its leading whitespace may be
    /// split off and returned as the tab.
    /// </summary>
    public MarkerText FindListMarkersFormattedAsText(HtmlParagraph paragraph)
    {
        var markerText = new MarkerText(null, null, null);
        foreach (var run in paragraph.Elements<HtmlTextElement>())
        {
            if (run.Style.GetFontColor() is { } color && color.IsSameRgb(textDeletionMarker.TextColor!.Value))
            {
                run.ChangeType = ChangeType.Deleted;
                markerText = markerText with { DeletedMarker = run };
            }
            else if (run.Style.GetFontColor() is { } color2 && color2.IsSameRgb(textInsertionMarker.TextColor!.Value))
            {
                run.ChangeType = ChangeType.Inserted;
                markerText = markerText with { InsertedMarker = run };
            }
            else if (markerText.Any() && TextListMarker.TrySplitLeadingWhitespace(run, out var tab))
                return markerText with { Tab = tab };
            else
                break;
        }

        return markerText;
    }

    public record MarkerText(HtmlTextElement? DeletedMarker, HtmlTextElement? InsertedMarker, HtmlTextElement? Tab)
    {
        public bool Any() => DeletedMarker is not null || InsertedMarker is not null;
    }
}
