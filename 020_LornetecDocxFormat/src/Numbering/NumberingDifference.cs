/*
 * Converts a draft numbering element into a pair of numbering instances and back, using its side
 * attribute. From chooses which side gets the parsed instance, ToXElements writes each present
 * side as its own tagged element, and GetValuesAsAttributes flattens both sides into previous and
 * current attribute pairs.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Numbering
{
    /// <summary>Holds <see cref="NumberingInstance" /> from both sides.</summary>
    // Left is null if right was added and right is null if left was deleted.
    public class NumberingDifference
    {
        public NumberingInstance? Left { get; init; }
        public NumberingInstance? Right { get; init; }

        /// <summary>
        /// A "left" side fills only Left and a "right" side fills only Right. A missing side
        /// attribute puts the same instance in both, and any other side value throws.
        /// </summary>
        public static NumberingDifference From(IReadOnlyXElement numbering)
        {
            Assert.That(numbering.Name == DR.numbering, "numbering.Name == DR.numbering");
            var resultInstance = NumberingInstance.From(numbering);
            return numbering.AttributeValue(DR.side) switch
            {
                "left" => new NumberingDifference { Left = resultInstance },
                "right" => new NumberingDifference { Right = resultInstance },
                null => new NumberingDifference { Left = resultInstance, Right = resultInstance },
                _ => throw new ArgumentOutOfRangeException(nameof(numbering), numbering, ""),
            };
        }

        /// <summary>
        /// Left is emitted before Right. When both hold an instance, as after a side-less input,
        /// two elements are yielded, one tagged left and one tagged right.
        /// </summary>
        public IEnumerable<XElement> ToXElements()
        {
            if (Left is not null)
            {
                var leftElement = Left.ToXElement();
                leftElement.Add(new XAttribute(DR.side, "left"));
                yield return leftElement;
            }
            if (Right is not null)
            {
                var rightElement = Right.ToXElement();
                rightElement.Add(new XAttribute(DR.side, "right"));
                yield return rightElement;
            }
        }

        /// <summary>
        /// Left feeds the previous attributes and Right feeds the current ones, and a null value
        /// skips its attribute. So a numbering with only Right set yields only current attributes,
        /// while empty strings are still written.
        /// </summary>
        public IEnumerable<XAttribute> GetValuesAsAttributes()
        {
            if (Left?.Value is not null)
            {
                yield return new XAttribute(DR.previousNumberingValue, Left.Value);
            }
            if (Right?.Value is not null)
            {
                yield return new XAttribute(DR.currentNumberingValue, Right.Value);
            }
            if (Left?.AbstractNumId is not null)
            {
                yield return new XAttribute(DR.previousAbstractNumId, Left.AbstractNumId);
            }
            if (Right?.AbstractNumId is not null)
            {
                yield return new XAttribute(DR.currentAbstractNumId, Right.AbstractNumId);
            }
            if (Left?.NumPath is not null)
            {
                yield return new XAttribute(DR.previousNumPath, Left.NumPath);
            }
            if (Right?.NumPath is not null)
            {
                yield return new XAttribute(DR.currentNumPath, Right.NumPath);
            }
        }
    }
}
