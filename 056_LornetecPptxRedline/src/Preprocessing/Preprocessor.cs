using System.Linq;
using Aspose.Slides;
using Aspose.Slides.SmartArt;
using Lornetec.Pptx.Redline.Extensions;

namespace Lornetec.Pptx.Redline.Preprocessing
{
	/// <summary> Preprocessor to be used on both comparison objects as the first step.</summary>
	internal class Preprocessor
	{
		private readonly PowerPointRedlineConfig _config;

		/// <summary> Constructor for preprocessor.</summary>
		public Preprocessor(PowerPointRedlineConfig config)
		{
			_config = config;
		}

		/// <summary> Preprocesses the presentation to ensure that the slide comparison works approriately.</summary>
		public void Preprocess(Presentation presentation)
		{
			if (_config.CompareSmartArt)
			{
				// The shapes are copied into a list before conversion because converting changes
				// the slide's shape collection.
				presentation.Slides.SelectMany(s => s.Shapes).OfType<ISmartArt>().ToList()
					.ForEach(art => art.ToAutoShapes());
			}
			if (_config.CompareGroupedShapes)
			{
				presentation.Slides.SelectMany(s => s.Shapes).OfType<IGroupShape>().ToList()
					.ForEach(group => group.Ungroup());
			}
			// Greyscale runs last, after SmartArt and groups have already been turned into plain
			// shapes.
			if (_config.ShowMatchesInGreyscale)
			{
				GreyscaleUtilities.ConvertToGreyscale(presentation);
			}
		}
	}
}
