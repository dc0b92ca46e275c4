/*
 * Holds left and right paragraph lists as one IBlockContentGroup; nothing here requires the two
 * lists to have equal lengths.
 */
namespace Lornetec.Html.Compare.Comparison.Alignment;

using System.Collections.Generic;
using Lornetec.Html.Model.Elements;

internal record ParagraphContentGroup(
    IReadOnlyList<HtmlParagraph> Left,
    IReadOnlyList<HtmlParagraph> Right) : IBlockContentGroup;
