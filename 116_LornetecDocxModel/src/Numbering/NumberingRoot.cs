using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Numbering
{
	internal sealed class NumberingRoot
	{
		readonly NamespaceDeclarations namespaceDeclarations;
		public NamespaceDeclarations NamespaceDeclarations => namespaceDeclarations;

		public readonly Dictionary<NumPicBulletId, NumPicBullet> NumPicBullets;
		public readonly Dictionary<AbstractNumId, AbstractNumberingDefinition> AbstractNumberingDefinitions;
		public readonly Dictionary<NumId, NumberingDefinition> NumberingDefinitions;

		/// <summary>
		/// Kept only to be written back unchanged; nothing here updates it when numbering
		/// definitions are added or removed.
		/// </summary>
		readonly int? numIdMacAtCleanUp;

		/// <summary>
		/// <p>An optional attribute that specifies numId id value that was found to be the maximum of all the unique identifiers used for the numId element within this Main Document, at the time this document was last edited.</p>
		/// <p>This checksum is used to ensure that referential integrity is maintained with the numId element (§17.9.16), and if/when serialized is always serialized back as a positive decimal integer.</p>
		/// </summary>
		/// <remarks>If this attribute isn't present then that implies the attribute's value is 0.</remarks>
		public int? NumIdMacAtCleanUp => numIdMacAtCleanUp;

		internal NumberingRoot (
			NamespaceDeclarations namespaceDeclarations,
			Dictionary<NumPicBulletId, NumPicBullet> numPicBullets,
			Dictionary<AbstractNumId, AbstractNumberingDefinition> abstractNumberingDefinitions,
			Dictionary<NumId, NumberingDefinition> numberingDefinitions,
			int? numIdMacAtCleanUp
		)
		{
			this.namespaceDeclarations = namespaceDeclarations;
			NumPicBullets = numPicBullets;
			AbstractNumberingDefinitions = abstractNumberingDefinitions;
			NumberingDefinitions = numberingDefinitions;
			this.numIdMacAtCleanUp = numIdMacAtCleanUp;
		}

		public XElement ToXElement(IModelPartContext numberingPart)
		{
			//equals: <numbering xmlns="http://schemas.openxmlformats.org/wordprocessingml/2006/main">
			return new XElement(XNames.W.numbering,
				this.NamespaceDeclarations.ToXAttributes().ToArray(),
				NumPicBullets.Values.Select(x => x.ToXElement(numberingPart)).ToArray(),
				AbstractNumberingDefinitions.Values.Select(a => a.ToXElement()).ToArray(),
				NumberingDefinitions.Values.Select(a => a.ToXElement()).ToArray(),
				Conversions.ToValElementIfNotNull(XNames.W.numIdMacAtCleanup, numIdMacAtCleanUp)
			);
		}
	}
}
