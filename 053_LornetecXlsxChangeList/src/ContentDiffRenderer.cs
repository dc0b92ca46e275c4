using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Docx.Common.Settings;
using Lornetec.Xlsx.ChangeList.DTO;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Xlsx.ChangeList
{
    /// <summary>
    /// Renders per-cell text differences either as HTML spans or as tokens built by a
    /// caller-supplied tokenizer.
    /// </summary>
    public static class ContentDiffRenderer
    {
        /// <summary>
        /// Produces a string which can be used to present a markup conversion to the user. Uses
        /// styled 'span' elements to signify inserted and deleted contents within a cell.
        /// </summary>
        public static string ToHtml(string original, string modified, ExcelRedlineMarkupSettings settings)
        {
            // A character diff needs both texts; when either side is null the whole cell becomes
            // one delete/insert pair instead.
            var edits = original != null && modified != null ?
                SuffixAutomaton.BasicDiff(original, modified)
                : DelInsEditScript(original, modified);

            return EditScriptToHtml(edits, settings).StringConcat();
        }

        /// <summary>
        /// Produces edit DTOs for presenting to the user the matched, deleted and inserted
        /// contents of a cell.
        /// </summary>
        public static IEnumerable<PrimitiveEditDto> ToEditDto(IEditTokenizer builder,
                                                              string original,
                                                              string modified)
        {
            var edits = original != null && modified != null ?
                SuffixAutomaton.BasicDiff(original, modified)
                : DelInsEditScript(original, modified);

            // The edits are produced lazily, so the tokenizer runs only as the caller enumerates
            // the result.
            foreach (var edit in edits)
            {
                switch (edit.Value)
                {
                    case Equal e:
                        yield return builder.Match(e.Eq.ToString());
                        break;
                    case DelIns di:
                        yield return builder.DelIns(di.Del.ToString(), di.Ins.ToString());
                        break;
                    default:
                        // Only Equal and DelIns are handled; any other edit kind aborts the
                        // enumeration.
                        throw new InvalidOperationException($"unexpected edit operation: {edit.Value}");
                }
            }
        }

        private static EditScript DelInsEditScript(string original, string modified)
        {
            var editScript = new EditScript();
            // The null-forgiving operators only silence the compiler: one side may still be null
            // here when a cell was added or cleared.
            editScript.AppendDelIns(original!, modified!, DelInsLabel.ContentDiffDelIns);
            return editScript;
        }

        private static IEnumerable<string> EditScriptToHtml(EditScript edits, ExcelRedlineMarkupSettings settings)
        {
            foreach (var edit in edits)
            {
                switch (edit.Value)
                {
                    case Equal e:
                        // Matched text gets a span with no style attribute, so it keeps the
                        // surrounding formatting.
                        yield return ToHtml(e.Eq.ToString(), null);
                        break;
                    case DelIns di:
                        // Deleted text is emitted before inserted text, so a replacement reads old
                        // then new.
                        yield return ToHtml(di.Del.ToString(), settings.DeletedTextStyle);
                        yield return ToHtml(di.Ins.ToString(), settings.InsertedTextStyle);
                        break;
                    default:
                        throw new InvalidOperationException($"unexpected edit operation: {edit.Value}");
                }
            }
        }

        /// <summary>
        /// Produces a 'span' element with stylistic decoration and encoded textual content.
        /// </summary>
        private static string ToHtml(string content, ExcelCellTextStyle settings)
        {
            // Content is encoded when the element is serialized, so cell text containing markup
            // is shown literally.
            var span = new XElement("span", new XText(content));
            if (settings != null)
            {
                span.SetAttributeValue("style", GetCss(settings));
            }
            return span.ToString();
        }

        /// <summary>
        /// Produces css styling from configuration to style a given text element.
        /// </summary>
        private static string GetCss(ExcelCellTextStyle settings)
        {
            var css = new List<string>();
            // The colour goes through an ARGB round trip so ColorTranslator can emit an HTML
            // colour code.
            var hexCode = System.Drawing.ColorTranslator.ToHtml(
                System.Drawing.Color.FromArgb(settings.TextColour.ToArgb()));
            css.Add("color: " + hexCode + ";");
            // At most one decoration is added; any other value leaves only the colour rule.
            switch (settings.TextDecoration)
            {
                case CellTextDecoration.StrikeThrough:
                    css.Add("text-decoration: line-through;");
                    break;
                case CellTextDecoration.Underline:
                    css.Add("text-decoration: underline;");
                    break;
                case CellTextDecoration.Bold:
                    css.Add("font-weight: bold;");
                    break;
            }
            return string.Join(" ", css);
        }

        /// <summary>
        /// Lets callers choose the DTO shape for matched and changed text segments.
        /// </summary>
        public interface IEditTokenizer
        {
            PrimitiveEditDto Match(string content);
            PrimitiveEditDto DelIns(string original, string modified);
        }
    }
}
