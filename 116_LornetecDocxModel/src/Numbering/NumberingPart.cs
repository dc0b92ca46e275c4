/*
 * Loads the numbering part of a package into a parsed model and writes it back. From reads the
 * part's XML and parses it, with the styles part, into a numbering root. The three dictionaries
 * expose that root's collections for in-place editing. Flush rebuilds the XML from the root and
 * replaces the part's content.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Numbering
{
	public sealed class NumberingPart
	{
		readonly OpcPart opcPart;
		readonly IModelPartContext modelPartContext;
		NumberingRoot root { get; }

		NumberingPart(OpcPart part, IModelPartContext context, NumberingRoot root)
		{
			opcPart = part;
			modelPartContext = context;
			this.root = root;
		}

		internal static NumberingPart From(OpcPart part, StylesPart stylesPart)
		{
			IModelPartContext modelPartContext = ModelPartContext.FromOpc(part);

			NumberingRoot root = NumberingParser.ParseNumberingRoot(
				modelPartContext.ToXDocument()?.Root ?? new XElement(XNames.W.numbering),
				stylesPart,
				modelPartContext
			);

			return new NumberingPart(part, modelPartContext, root);
		}

		public Dictionary<NumPicBulletId, NumPicBullet> NumPicBullets
			=> root.NumPicBullets;

		public Dictionary<AbstractNumId, AbstractNumberingDefinition> AbstractNumberingDefinitions
			=> root.AbstractNumberingDefinitions;

		public Dictionary<NumId, NumberingDefinition> NumberingDefinitions
			=> root.NumberingDefinitions;

		public void Flush()
		{
			XElement xElement = root.ToXElement(modelPartContext);

			ModelPackage.ReplaceXml(opcPart, xElement);
		}
	}
}
