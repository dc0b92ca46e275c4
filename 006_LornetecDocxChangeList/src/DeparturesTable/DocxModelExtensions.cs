/*
 * Provides helpers for departures table cells: one sets a paragraph's left indent in whole tab
 * widths, optionally pulling the first line back one tab; the other shortens a list of text runs
 * to a word limit and ends them with a marker.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

/// <summary>
/// Extension methods on Docx content and formatting types used when building
/// departures table cell content (indentation, word truncation).
/// </summary>
internal static class DocxModelExtensions
{
  const int DefaultTabWidth = 709;

  public static Paragraph WithIndent(this Paragraph paragraph, int tabCount = 1, bool firstLineHanging = false)
  {
    var hanging = 0;
    if (firstLineHanging)
    {
      hanging = -DefaultTabWidth;
    }

    // With tabCount 2 and a hanging first line, Left is 1418 and FirstLine is -709, so the first
    // line starts one tab in.
    var defaultTabCount = tabCount * DefaultTabWidth;
    return paragraph.SetStyle(
      paragraph.Style.WithProperty(
        new Indent(null, null, null, null, Left: defaultTabCount, null, null, null, null, null, FirstLine: hanging, null)));
  }

  public static IEnumerable<Text> TruncateWords(this IList<Text> text, int maxWords = 6)
  {
    var outputText = new List<Text>();
    var textConcat = text.Select(t => t.Value).StringConcat();
    var currentWordCount = 0;

    // Text up to one word over the limit is returned whole, so with the default of 6 a seven-word
    // text is kept.
    if (textConcat.CountWords() <= maxWords + 1)
      return text;

    foreach (var t in text)
    {
      var currentWords = t.Value.CountWords();
      currentWordCount += currentWords;
      if (currentWordCount <= maxWords)
      {
        outputText.Add(t);
      }
      else
      {
        // Words still allowed from this run, e.g. limit 6, earlier runs 4 words, this run 5: 6 -
        // (9 - 5) = 2.
        var remainingWordCount = maxWords - (currentWordCount - currentWords);
        var value = t.Value.Split(default(char[])!, StringSplitOptions.RemoveEmptyEntries).Take(remainingWordCount)
                     .StringJoin(" ");
        var replacement = new Text(value + "[...]");
        // The run's style is kept only when some words survive; otherwise the marker stays
        // unstyled.
        if (!string.IsNullOrWhiteSpace(value))
          replacement = replacement.SetStyle(t.Style);
        outputText.Add(replacement);

        break;
      }
    }

    return outputText;
  }
}
