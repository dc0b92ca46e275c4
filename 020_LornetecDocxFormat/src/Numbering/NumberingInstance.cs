/*
 * Reads a numbering or inline numbering element into an immutable record of three draft attributes
 * plus the w:numPr child, and writes it back as a draft numbering element.
 */
using Lornetec.Docx.Schema;
using Lornetec.Docx.Format.Styles;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Numbering
{
    /// <param name="Value">The <c>draft:numberingvalue</c> attribute value of numbering.</param>
    /// <param name="AbstractNumId">The <c>draft:abstractnumid</c> attribute value of numbering.</param>
    /// <param name="NumPath">The <c>draft:numpath</c> attribute value of numbering.</param>
    /// <param name="NumPr">The <c>w:numpr</c> element of numbering.</param>
    public record NumberingInstance(string? Value, string? AbstractNumId, string? NumPath, NumPr? NumPr)
    {
        /// <summary>
        /// Missing attributes become null, but a missing w:numPr fails the assertion. Inline input
        /// is accepted, yet ToXElement always writes DR.numbering.
        /// </summary>
        public static NumberingInstance From(IReadOnlyXElement numbering)
        {
            Assert.That(
                numbering.Name == DR.numbering || numbering.Name == DR.inlineNumbering,
                "numbering.Name == DR.numbering || numbering.Name == DR.inlineNumbering"
            );

            string? numberingValue = numbering.AttributeValue(DR.numberingValue);
            string? abstractNumId = numbering.AttributeValue(DR.abstractNumId);
            string? numPath = numbering.AttributeValue(DR.numPath);

            var numPrRaw = numbering.Element(XNames.W.numPr).AssertNotNull();
            return new NumberingInstance(numberingValue, abstractNumId, numPath, new NumPr(numPrRaw));
        }

        /// <summary>
        /// Null attributes are written as empty strings, so a null Value comes back from From as ""
        /// rather than null.
        /// </summary>
        public XElement ToXElement()
        {
            return new XElement(
                DR.numbering,
                new XAttribute(DR.numberingValue, Value ?? string.Empty),
                new XAttribute(DR.abstractNumId, AbstractNumId ?? string.Empty),
                new XAttribute(DR.numPath, NumPath ?? string.Empty),
                NumPr?.ToXElement()
            );
        }
    }

    public static class NumberingInstanceExtensions
    {
        /// <summary>
        /// Both a null instance and an empty Value count as having no value, which covers the empty
        /// string ToXElement writes for a null Value.
        /// </summary>
        public static bool HasValue(this NumberingInstance? instance) => !string.IsNullOrEmpty(instance?.Value);
    }
}
