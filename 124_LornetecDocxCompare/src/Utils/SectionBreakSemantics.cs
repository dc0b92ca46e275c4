/*
 * Reads and adjusts the w:type of section properties to decide how a section break can be reduced.
 * TrimBreak uses IsConvertibleToContinuous to choose between two outcomes: making the next section
 * continuous, or folding the current sectPr's type into the next one and dropping the current
 * sectPr.
 */
using System;
using System.Globalization;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Utils
{
    internal static class SectionBreakSemantics
    {
        /// <summary>
        /// A missing w:type counts as a flow break, as do nextPage and nextColumn; continuous,
        /// evenPage and oddPage return false.
        /// </summary>
        public static bool IsFlowBreak(IReadOnlyXElement sectPr)
        {
            string typeValue = sectPr.Element(XNames.W.type)?.Attribute(XNames.W.val)?.Value;

            return typeValue == null || typeValue == "nextPage" || typeValue == "nextColumn";
        }

        /// <summary>
        /// Conversion is refused when the next section starts in a new column, or when both
        /// sections define w:cols with more than one column. For example, num="2" then num="3"
        /// returns false, while num="2" followed by no w:cols returns true.
        /// </summary>
        public static bool IsConvertibleToContinuous(IReadOnlyXElement currSectPr, IReadOnlyXElement nextSectPr)
        {
            if (nextSectPr.Element(XNames.W.type)?.Attribute(XNames.W.val)?.Value == "nextColumn")
            {
                return false;
            }

            IReadOnlyXElement? currCols = currSectPr.Element(XNames.W.cols);
            if (currCols != null)
            {
                IReadOnlyXElement? nextCols = nextSectPr.Element(XNames.W.cols);

                if (nextCols != null && IsMultiColumn(currCols) && IsMultiColumn(nextCols))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Missing, non-numeric, or values of 1 or less count as single-column: "2" gives true,
        /// while "1" and "x" give false.
        /// </summary>
        public static bool IsMultiColumn(IReadOnlyXElement cols)
        {
            string? numValue = cols.Attribute(XNames.W.num)?.Value;

            return (
                numValue != null
                && int.TryParse(
                    numValue,
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out int num)
                && num > 1);
        }

        public static bool IsContinuous(IReadOnlyXElement sectPr)
        {
            return sectPr.Element(XNames.W.type)?.Attribute(XNames.W.val)?.Value == "continuous";
        }

        public static void TrimBreak(XElement curr, XElement next)
        {
            // When conversion is not allowed, the next sectPr takes the current w:type, or none,
            // and curr is removed from its parent. Otherwise the next sectPr's type becomes
            // continuous, placed in schema order.
            if (!IsConvertibleToContinuous(curr, next))
            {
                next.Element(XNames.W.type)?.Remove();

                XElement? currType = curr.Element(XNames.W.type);

                if (currType != null)
                {
                    next.InsertInWmlOrder(currType, XNames.W.CT_SectPr);
                }

                curr.Remove();
                return;
            }

            next.InsertOrReplaceInWmlOrder(
                new XElement(XNames.W.type, new XAttribute(XNames.W.val, "continuous")),
                XNames.W.CT_SectPr);
        }
    }
}
