/*
 * Produces the w:rPr for a run matched between the left and right documents and records a
 * formatting change when the effective properties differ. It starts from the right run's own w:rPr
 * and compares the effective run properties that each document's style cache resolves. If they
 * differ, it adds a w:rPrChange holding the filtered earlier properties plus revision attributes.
 * The change type is fixed to NotApplicable and there are no children.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffRunProperty : DiffElement
    {
        private DiffRunProperty(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent)
            : base(children, leftParent, rightParent, ChangeType.NotApplicable)
        {
        }

        public static DiffRunProperty From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent)
        {
            return new DiffRunProperty(null, leftParent, rightParent);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            XElement result = RightParent?.Element(XNames.W.rPr)?.Clone() ?? new XElement(XNames.W.rPr); 

            // A missing side counts as RunProperties.Empty, so a run that exists on only one side
            // is compared against empty properties.
            var rightProperties = RightParent == null ? RunProperties.Empty : state.RightDocument.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveRunProperties(RightParent);
            var leftProperties = LeftParent == null ? RunProperties.Empty :state.LeftDocument.MainDocxPart.EffectiveStyleDefinitionsCache.GetEffectiveRunProperties(LeftParent); ;

            // Delta handling
            if (rightProperties == leftProperties)
            {
                return result;
            }

            var rightPr = RightParent?.Element(XNames.W.rPr) ?? new XElement(XNames.W.rPr);
            
            var prevStyleProperties = RunProperties.From(rightPr);
            // The filter works out which earlier properties to report from the left and right
            // effective properties and the right run's direct properties, under the comparison
            // configuration.
            var delta = StylePropertiesFilter.GetEffectivePreviousStyleProperties(state.ConfigHelper, leftProperties, rightProperties, prevStyleProperties);
            
            var previousStylePropertiesAsXElement = RunProperties.From(delta).ToXElement();
            
            // Check if the Delta is the same as the current properties. If true we skip adding it as the differences reflect this change.
            var thisRprToXElement = rightProperties.ToXElement();
            // If the derived earlier properties normalise to the same XML as the current effective
            // ones, a w:rPrChange would show no visible difference, so none is added.
            if (DocxUtils.IsEqualUpToNormalisation(previousStylePropertiesAsXElement, thisRprToXElement))
            {
                return result;
            }

            // Delta has a change so add result.
            result.Add(new XElement(XNames.W.rPrChange, previousStylePropertiesAsXElement, state.ConfigHelper.GetRevisionAttributes()));
            return result;
        }
    }
}
