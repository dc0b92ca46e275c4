/*
 * Serializes a picture bullet as a numPicBullet element holding its id and a single child element
 * built from its drawing content.
 */
using System;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Numbering
{
	public sealed record NumPicBullet(NumPicBulletId Id, DocxContent Drawing)
	{
		public XElement ToXElement(IModelPartContext part)
		{
			//equals: <w:numPicBullet w:numPicBulletId="0">
			return new XElement(XNames.W.numPicBullet,
				new XAttribute(XNames.W.numPicBulletId, Id),
				GetContentWrapperElement(part)
			);
		}

		XElement GetContentWrapperElement(IModelPartContext part)
		{
			if (Drawing is BlockAlternateContentCore) {
				return Drawing.ToXElement(part).Single();
			}

			Assert.That(Drawing is Pict or WObject, "Drawing is Pict or WObject");
			XElement run = Drawing.ToXElement(part).Single();
			Assert.That(run.Name == XNames.W.r, "run.Name == W.r");
			// Pict and WObject content serialize as a w:r run. The run wrapper is dropped and only
			// its one child is kept, so Single throws if the run holds more or fewer children.
			return run.Elements().Single();
		}
	}
}
