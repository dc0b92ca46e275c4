using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
	internal partial class DrawingParser
	{
		/// <summary>
		/// The kind of a w:drawing, from the marker elements it contains. The markers are tried in
		/// the order of <see cref="DrawingElementLookup"/>, so a picture (which also carries a
		/// preset geometry) is an image and a shape holding a txbxContent is a text box; a drawing
		/// with no marker is Unknown.
		/// </summary>
		private static DrawingType DetermineDrawingType(IReadOnlyXElement element)
		{
			var names = new HashSet<XName>(element.Descendants().Select(d => d.Name));
			foreach (KeyValuePair<XName, DrawingType> marker in DrawingElementLookup)
			{
				if (names.Contains(marker.Key))
				{
					return marker.Value;
				}
			}

			return DrawingType.Unknown;
		}
	}
}
