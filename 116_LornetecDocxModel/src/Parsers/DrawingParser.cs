/*
 * Converts a w:drawing element into one content item, either a text box container holding parsed
 * text box content or a run- or block-level drawing core. The text box branch parses every nested
 * w:txbxContent through the global dispatcher passed to the constructor. Relationship ids
 * referenced anywhere inside the drawing are resolved against the containing part and attached to
 * the result.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using log4net;
namespace Lornetec.Docx.Model.Parsers
{
	using System;

	internal partial class DrawingParser : IParser
	{
		/// <summary>
		/// The dispatcher used to parse nested text box content. This parser does not handle those
		/// elements itself.
		/// </summary>
		private IParser _globalParser;

		private static readonly ILog Logger;

		private static readonly Dictionary<XName, DrawingType> DrawingElementLookup;

		public DrawingParser(IParser globalParser)
		{
			_globalParser = globalParser;
		}
        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.W.drawing, "element.Name == W.drawing");
            DrawingType drawingType = DetermineDrawingType(element);
            // Resolved before the type branch, so both kinds of result carry the same relationship
            // map.
            Dictionary<string, ModelRelationship> relatedParts = GetRelatedParts(element, part);
            if (drawingType == DrawingType.TextBox)
            {
                // ToList forces the nested parses as soon as this item is produced. Cast throws if
                // the dispatcher returns anything that is not TextBoxContent for a txbxContent
                // element.
                yield return new DrawingTextBoxContainer(element, element.Descendants(XNames.W.txbxContent).SelectMany((IReadOnlyXElement t) => _globalParser.Parse(t, part)).Cast<TextBoxContent>()
                    .ToList(), relatedParts);
                yield break;
            }
            // The parent must exist; the assert runs before the name test. A drawing under w:r,
            // w:p or w:sdtContent counts as inline, and any other parent gives block-level
            // content.
            if (element.Parent.AssertNotNull().Name.IsAnyOf(XNames.W.r, XNames.W.p, XNames.W.sdtContent))
            {
                yield return new RunDrawingCore(element, drawingType, relatedParts);
            }
            else
            {
                yield return new BlockDrawingCore(element, drawingType, relatedParts);
            }
        }
		/// <summary>
		/// Gathers every r:id attribute value on the descendants and looks each one up in the part.
		/// Only ids whose relationship exists and has a target part are kept. For example, rId3
		/// with no relationship and rId4 pointing at an image part give a map containing only rId4.
		/// </summary>
		private static Dictionary<string, ModelRelationship> GetRelatedParts(IReadOnlyXElement element, IModelPartContext part)
		{
			return element.Descendants().SelectMany(delegate (IReadOnlyXElement d)
			{
				return d.Attributes(XNames.R.id);
			}).Select(delegate (IReadOnlyXAttribute attr)
			{
				return attr.Value;
			})
			.Select(delegate (string id)
			{
				return new ValueTuple<string, ModelRelationship>(id, (!part.TryGetRelationship(id, out ModelRelationship value)) ? null : value);
			})
			.Where(delegate (ValueTuple<string, ModelRelationship> pair)
			{
				return pair.Item2?.TargetPart != null;
			})
			.ToDictionaryIgnoringDoubles((ValueTuple<string, ModelRelationship> pair) => pair.Item1, (ValueTuple<string, ModelRelationship> pair) => pair.Item2);
		}

		static DrawingParser()
		{
			Logger = LogManager.GetLogger(typeof(DrawingParser));
			// Maps marker element names to drawing types. Both chart namespaces map to Chart, and
			// custom and preset geometry both map to Shape.
			DrawingElementLookup = new Dictionary<XName, DrawingType>
			{
				{
					XNames.A.blip,
					DrawingType.Image
				},
				{
					XNames.W.txbxContent,
					DrawingType.TextBox
				},
				{
					XNames.C.chart,
					DrawingType.Chart
				},
				{
					XNames.CX.chart,
					DrawingType.Chart
				},
				{
					XNames.DGM.relIds,
					DrawingType.Diagram
				},
				{
					XNames.W14.contentPart,
					DrawingType.CustomContent
				},
				{
					XNames.A.custGeom,
					DrawingType.Shape
				},
				{
					XNames.A.prstGeom,
					DrawingType.Shape
				}
			};
		}
    }
}
