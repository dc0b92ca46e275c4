/*
 * Applies redline formatting to a styled math element by rewriting the run properties nested in
 * its property XML. The XML is found or created down to the control-properties and run-properties
 * children. The redline style is then applied to the parsed run properties, and the rebuilt XML
 * becomes the element's new properties.
 */
using System;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using RedlineStyleMapping;

namespace MathRedline
{
	internal sealed class MathElementRedlineStyler
	{
		private readonly RedlineSettings _settings;

		public MathElementRedlineStyler(RedlineSettings settings)
		{
			_settings = settings;
		}

		public void ApplyMathRedline(StyledMathElement element)
		{
			if (element.Revision == null)
				return;

			// Only delete and insert revisions are mapped; move or other revisions throw.
			var style = element.Revision switch
			{
				Revision.Delete _ => _settings.TextDeletion,
				Revision.Insert _ => _settings.TextInsertion,
				_ => throw new ArgumentOutOfRangeException(nameof(element))
			};

			// When ToXElement yields null, an empty element with the properties' name stands in so
			// the children can be added.
			var xml = element.Properties.ToXElement() 
				?? new XElement(element.Properties.Name);

			// Missing children are created in WML order, keeping the XML in schema order.
			var mrPr = xml.GetOrCreateElementInWmlOrder(XNames.M.ctrlPr);
			var rPr = mrPr.GetOrCreateElementInWmlOrder(XNames.W.rPr);

			// Underline is removed after the style is applied, so the result has none even if the
			// redline style sets one.
			var properties = DocxModelInternals.ParseRunProperties(rPr)
				.WithProperties(RedlineStyleExtensions.StyleProperties(style))
				.WithoutProperty<Underline>();

			rPr.ReplaceWith(properties.ToXElement());

			// The edited XML is wrapped into new properties because only the copy was changed.
			element.Properties = new MathElementProperties(xml, xml.Name);
		}
	}
}
