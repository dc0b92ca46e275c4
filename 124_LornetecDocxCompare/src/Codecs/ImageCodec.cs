/*
 * Encodes each image drawing as one diff atom, and decodes difference atoms into image diff
 * elements. The atom's character depends only on the drawing's image content. The hashes of its
 * picture elements are joined into a key, and each distinct key keeps one special character for
 * the life of this instance.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
namespace Lornetec.Docx.Compare.Codecs
{
	internal class ImageCodec : IXElementCodec
	{
		private readonly Dictionary<string, char> imageToken;

		private readonly SpecialCharacterManager characterManager;

		public ImageCodec(SpecialCharacterManager characterManager)
		{
			this.characterManager = characterManager;
			imageToken = new Dictionary<string, char>();
		}

		public IEnumerable<Lornetec.Docx.Compare.Diff.Atom.Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
		{
			Assert.That(DrawingUtils.IsImage(element), "DrawingUtils.IsImage(element)");
			char c = Encode(element, part);
			ancestors.Push(element);
			yield return Lornetec.Docx.Compare.Diff.Atom.Atom.From(c, element, ancestors);
			ancestors.Pop();
		}

		public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
		{
			// The input is materialized once unless it is already a list, then each atom is mapped
			// lazily through DiffImage.From.
			return (dAtoms as IReadOnlyList<IDifferenceAtom> ?? dAtoms.ToArray()).Select(DiffImage.From);
		}

		private char Encode(IReadOnlyXElement element, IReadOnlyDocxPart part)
		{
			// For example, a drawing whose two pictures hash to h1 and h2 gets the key h1h2, so
			// the order of the pictures affects matching.
			string key = element.Descendants(XNames.PIC.pic).Select((IReadOnlyXElement pic) => GetImageHash(pic, part)).StringConcat();
			if (imageToken.TryGetValue(key, out var value))
			{
				return value;
			}
			return imageToken[key] = characterManager.GetNextSpecialCharacter<ImageCodec>();
		}

		private static string GetImageHash(IReadOnlyXElement element, IReadOnlyDocxPart part)
		{
			Assert.That(element.Name == XNames.PIC.pic, "ImageCodec can only encode PIC elements");
			var (relationShipId, foundInBlip) = ImageUtils.GetRelationShipId(element);
			// A picture whose image cannot be resolved falls back to one fixed marker, so all such
			// pictures share a hash and match one another.
			return ImageUtils.GetImageHash(part, relationShipId, foundInBlip) ?? "imageNotFound";
		}
	}
}
