/*
 * Marks inserted or deleted drawings with the matching redline text color from the settings, and
 * returns the drawing untouched when it has no revision or that style has no text color.
 */
using System;
using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace DrawingRedline
{
	internal sealed class DrawingRedlineStyler
	{
		private readonly RedlineSettings _settings;

		public DrawingRedlineStyler(RedlineSettings settings)
		{
			_settings = settings;
		}

		public Drawing ApplyDrawingRedline(Drawing drawing)
		{
			// Move revisions reach the discard arm and throw, while a null revision means no
			// markup.
			var color = drawing.Revision switch
			{
				Revision.Delete _ => _settings.TextDeletion.TextColor,
				Revision.Insert _ => _settings.TextInsertion.TextColor,
				null => null,
				_ => throw new ArgumentOutOfRangeException(nameof(drawing))
			};

			if (color == null)
				return drawing;
			
			// The chain sets alpha 50000, a 0.4 background shading and a 15000 border in the
			// revision color, then filters extensions with a test for an SVG blip descendant.
			return drawing
				.SetAlpha(50000)
				.SetBackgroundShading(color.Value, 0.4f)
				.SetBorder(color.Value, 15000)
				.FilterExtensions(ext => ext.Descendants(XNames.ASVG.svgBlip).Any());
		}
	}
}
