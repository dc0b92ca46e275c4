/*
 * Record pairing a left and a right paragraph as one block-content group.
 */
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Alignment;

internal record ParagraphPair(HtmlParagraph Left, HtmlParagraph Right) : IBlockContentGroup;
