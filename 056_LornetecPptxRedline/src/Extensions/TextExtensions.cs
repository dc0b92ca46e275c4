using System.Collections.Generic;
using System.Linq;
using Aspose.Slides;
using Aspose.Slides.Charts;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.Redline.Extensions;

/// <summary>
/// Joins in this file use a space between items on one line (group shapes, row cells), no
/// separator between runs of one paragraph, and "\n" between stacked items (slide shapes, table rows).
/// </summary>
internal static class TextExtensions
{
    #region IsTextContainer (Shape)
    /// <summary>
    /// Whether the <paramref name="shape"/> is one which contains text.
    /// </summary>
    public static bool IsTextContainer(this ISlideComponent shape)
        => shape is IAutoShape or IGroupShape or ITable or ISlide;
    #endregion

    #region ExtractText (Shape)
    /// <summary>
    /// Extract any text from the given container <paramref name="shape"/>.
    /// </summary>
    /// <remarks>
    /// Returns empty string, not <c>null</c>, if the <paramref name="shape"/> is
    /// not a container OR if the container has no text.
    /// </remarks>
    /// <seealso cref="IsTextContainer"/>
    public static string ExtractText(this ISlideComponent shape)
    {
        if (!shape.IsTextContainer()) return string.Empty;

        // IsTextContainer has already excluded other types, so the default arm only stops the
        // switch from failing to compile.
        return shape switch
        {
            IAutoShape s       => s.ExtractText(),
            IGroupShape s      => s.ExtractText(),
            ISlide s           => s.ExtractText(),
            ITable s           => s.ExtractText(),
            _                  => string.Empty
        };
    }

    /// <inheritdoc cref="ExtractText(ISlideComponent)"/>
    public static string ExtractText(this IAutoShape autoShape) => autoShape.TextFrame.Text;
    /// <inheritdoc cref="ExtractText(ISlideComponent)"/>
    public static string ExtractText(this IGroupShape groupShape) 
        => groupShape.Shapes.Select(ExtractText).StringJoin(" ");
    /// <inheritdoc cref="ExtractText(ISlideComponent)"/>
    public static string ExtractText(this ISlide slide) => slide.Shapes.ExtractText();
    /// <inheritdoc cref="ExtractText(ISlideComponent)"/>
    public static string ExtractText(this IShapeCollection shapes) 
        => shapes.Select(ExtractText).StringJoin("\n");
    /// <inheritdoc cref="ExtractText(ISlideComponent)"/>
    public static string ExtractText(this ITable table) 
        => table.Rows.Select(ExtractText).StringJoin("\n");

    /// <summary>
    /// Extract the text from each <paramref name="row"/>.
    /// One <paramref name="row"/> represents the text of one Excel row.
    /// </summary>
    public static string ExtractText(this IRow row) 
        => row.Select(ExtractText).StringJoin(" ");
    
    /// <summary>
    /// Extract the text from each <paramref name="col"/>.
    /// One <paramref name="col"/> represents the text of one Excel column.
    /// </summary>
    public static string ExtractText(this IColumn col) 
        => col.Select(ExtractText).StringJoin(" ");

    /// <summary>
    /// Extract each <paramref name="cell"/>'s text.
    /// One <paramref name="cell"/> represents one Excel cell.
    /// </summary>
    public static string ExtractText(this ICell cell) => cell.TextFrame.Text;
    /// <inheritdoc cref="ExtractText(ISlideComponent)"/>
    public static string ExtractText(this IParagraph paragraph)
        => paragraph.Portions.Select(ExtractText).StringJoin(string.Empty);
    /// <inheritdoc cref="ExtractText(ISlideComponent)"/>
    public static string ExtractText(this IPortion portion) => portion.Text;

    /// <inheritdoc cref="ExtractText(ISlideComponent)"/>
    public static string ExtractText(this IChart chart)
        => new[]
        {
            // title
            chart.ChartTitle.TextFrameForOverriding?.Text ?? string.Empty,

            // category values
            chart.ChartData.DataSourceType == ChartDataSourceType.Workbook
                ? chart.ChartData.ExternalWorkbookPath
                : chart.ChartData.Categories.Select(c => c.AsCell.Value?.ToString() ?? string.Empty).StringJoin(" "),
           
            // series values
            chart.ChartData.DataSourceType == ChartDataSourceType.Workbook
                ? string.Empty
                : chart.ChartData.Series.SelectMany(s =>
                    s.Name.AsCells.Select(c => c.Value.ToString() ?? string.Empty)).StringJoin(" ")
        }.StringJoin(" ");
    #endregion

    public static void CopyFrom(this ITextFrame target, ITextFrame from) {
        // Clearing first stops the copied paragraphs from being appended after the target's
        // existing text.
        target.Paragraphs.Clear();
        target.Paragraphs.Add(from.Paragraphs);
    }
    
    #region GetTextWithHeights
    /// <summary>
    /// Get the text along with an approximation of its font size for each shape
    /// in the given slide.
    /// </summary>
    /// <seealso cref="TextWithHeight"/>
    public static IEnumerable<TextWithHeight> GetTextWithHeights(this ISlide slide) 
        => slide.Shapes.SelectMany(GetTextWithHeights);

    /// <summary>
    /// FontHeight is in the unit Aspose uses for portion heights. The same record is used for the
    /// separator entries.
    /// </summary>
    public record TextWithHeight(float FontHeight, string Text);

    /// <summary>
    /// Only these shape types give entries. Any other shape gives an empty sequence and is skipped
    /// without raising an error.
    /// </summary>
    private static IEnumerable<TextWithHeight> GetTextWithHeights(this IShape shape) 
        => shape switch
        {
            IAutoShape @as         => @as.GetTextWithHeights(),
            IGroupShape gs         => gs.GetTextWithHeights(),
            ITable t               => t.GetTextWithHeights(),
            IChart c               => c.GetTextWithHeights(),
            _                      => Enumerable.Empty<TextWithHeight>()
        };

    /// <summary>
    /// Each paragraph forms one group, so a "\n" entry follows every paragraph that has portions.
    /// </summary>
    private static IEnumerable<TextWithHeight> GetTextWithHeights(this IAutoShape shape)
        => shape.TextFrame.Paragraphs.Select(p => p.GetTextWithHeights()).FlattenWithNewlines();

    private static IEnumerable<TextWithHeight> GetTextWithHeights(this IGroupShape shape)
        => shape.Shapes.SelectMany(GetTextWithHeights);

    private static IEnumerable<TextWithHeight> GetTextWithHeights(this ITable table)
        => table.Rows.SelectMany(r => r.GetTextWithHeights());

    /// <summary>
    /// Each cell's paragraphs are flattened into one group, so a single "\n" follows each cell and
    /// not each paragraph.
    /// </summary>
    private static IEnumerable<TextWithHeight> GetTextWithHeights(this IRow row)
        => row.Select(c => c.TextFrame.Paragraphs.SelectMany(p => p.GetTextWithHeights())).FlattenWithNewlines();

    private static IEnumerable<TextWithHeight> GetTextWithHeights(this IParagraph para)
        => para.Portions.Select(p => new TextWithHeight(p.GetFontHeight(), p.Text));

    private static float GetFontHeight(this IPortion portion) 
        => portion.PortionFormat.GetFontHeight();
    
    private static float GetFontHeight(this IPortionFormat format)
    {
        var formatHeight = format.FontHeight;
        // A portion with no explicit size reports NaN, so the inherited effective height is used
        // in its place.
        if (!float.IsNaN(formatHeight)) return formatHeight;

        return format.GetEffective().FontHeight;
    }

    private static IEnumerable<TextWithHeight> FlattenWithNewlines(
        this IEnumerable<IEnumerable<TextWithHeight>> @this)
    {
        foreach (var list in @this)
        {
            // The inner sequence is materialized once because it is both enumerated and counted,
            // and then its last item is read.
            var items = list.AsList();
            foreach (var item in items) yield return item;
            if (items.Count <= 0) continue;

            // Marks the end of a paragraph or cell with a "\n" entry that reuses the last
            // portion's font height, so the separator has a height like its neighbours. Empty
            // groups get no separator.
            yield return items.Last() with
            {
                Text = "\n"
            };
        }
    } 
    #endregion
    
    #region GetTextWithHeight In the IChart Helpers
    /// <summary>
    /// The title is listed even for workbook-linked charts, and it comes before the legend entries.
    /// </summary>
    private static IEnumerable<TextWithHeight> GetTextWithHeights(this IChart chart)
    {
        // chart may or may have a Title
        var titleTextFrame = chart.ChartTitle?.TextFrameForOverriding;
        if (titleTextFrame is not null) foreach (var para in titleTextFrame.Paragraphs)
        {
            // Chart title paragraphs get a fixed height of 12 because no font height is read for
            // them.
            yield return new TextWithHeight(12, para.ExtractText());
        }

        // Aspose can't access category text from charts linked to an Excel data source,
        // so we can't catch changes to those categories. This is a known limitation.
        if (chart.ChartData.DataSourceType == ChartDataSourceType.Workbook) yield break;
        
        // Legend text won't support partial heights, so we'll
        // use the first height we find
        if (chart.HasLegend)
        {
            // Only the legend's own height is read, without falling back to the effective value.
            // When it is unset, the iterator ends here and no series names are listed.
            var legendHeight = chart.Legend.TextFormat.PortionFormat.FontHeight;
            if (float.IsNaN(legendHeight)) yield break;
            var series = chart.ChartData.Series.Select(s => s.Name.ToString()).ToList();
            foreach (var s in series) yield return new TextWithHeight(legendHeight, s);
        }

        // We can't detect font height in the Chart's category values or series values,
        // so we don't check the heights of those
    }
    #endregion
}
