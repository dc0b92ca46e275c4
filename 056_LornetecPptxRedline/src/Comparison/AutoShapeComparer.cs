/*
 * Compares the text of a left auto shape with a result shape and, when the text differs, has
 * TextFrameComparer write the redline into the result's text frame. Shapes whose text is unchanged
 * are left alone, as are pairs where both are slide-number placeholders, unless the config asks to
 * compare slide numbers. Before comparing, PreserveAutofitSetting tries Shape autofit with zeroed
 * vertical margins and reverts it if the shape gets smaller. Any autofit other than Normal is then
 * set to None. Normal is applied afterwards if the redlined text came out longer.
 */
using System.Linq;
using Aspose.Slides;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Pptx.ChangeList;

namespace Lornetec.Pptx.Redline.Comparison
{
    public class AutoShapeComparer
    {
        private readonly PowerPointRedlineConfig _config;
        private readonly TextFrameComparer _textFrameComparer;

        public AutoShapeComparer(PowerPointRedlineConfig config)
        {
            _config = config;
            _textFrameComparer = new TextFrameComparer(config);
        }

        public void UpdateComparedAutoShape(IAutoShape left, IAutoShape result, ISlideEventRegistry registry)
        {
            // Captured before comparison so the length check after it can see whether the redline
            // lengthened the text.
            string originalText = result.TextFrame.Text;

            if (left.TextFrame.Text == originalText)
                return;

            // Both shapes must be slide-number placeholders; one alone does not skip the
            // comparison.
            if (new[] {left, result}.All(s => s.Placeholder is {Type: PlaceholderType.SlideNumber})
                && !_config.CompareSlideNumbers)
            {
                return;
            }

            PreserveAutofitSetting(result);
            if (result.TextFrame.TextFrameFormat.AutofitType != TextAutofitType.Normal)
                result.TextFrame.TextFrameFormat.AutofitType = TextAutofitType.None;
            _textFrameComparer.Compare(left.TextFrame,
                                       result.TextFrame,
                                       registry,
                                       null);

            // E.g. 10 original characters becoming 18 after insertions switches the frame to
            // Normal autofit.
            if (result.TextFrame.Text.Length > originalText.Length)
                result.TextFrame.TextFrameFormat.AutofitType = TextAutofitType.Normal;
        }

        private static void PreserveAutofitSetting(IAutoShape b)
        {
            if (b.TextFrame.Text.IsNullOrEmpty())
                return;

            TextAutofitType defaultAutofit = b.TextFrame.TextFrameFormat.AutofitType;
            // Normal autofit is left unchanged here.
            if (defaultAutofit == TextAutofitType.Normal)
                return;

            float originalHeight = b.Frame.Height;
            float originalY = b.Y;
            float originalX = b.X;
            float originalWidth = b.Width;

            double originalTopMargin = b.TextFrame.TextFrameFormat.MarginTop;
            double originalBottomMargin = b.TextFrame.TextFrameFormat.MarginBottom;

            b.TextFrame.TextFrameFormat.MarginTop = 0;
            b.TextFrame.TextFrameFormat.MarginBottom = 0;

            b.TextFrame.TextFrameFormat.AutofitType = TextAutofitType.Shape;

            // Read after the switch to Shape so they reflect any resize it caused.
            float newHeight = b.Height;
            float newWidth = b.Width;

            // Only use 'Shape' autofit option if it doesn't shrink the text
            if (newHeight < originalHeight || newWidth < originalWidth)
            {
                b.TextFrame.TextFrameFormat.AutofitType = defaultAutofit;
                b.SetGeometryPreservingFlip(originalX, originalY, originalWidth, originalHeight);
            }

            // Margins stay zero unless the height grew.
            if (newHeight > originalHeight)
            {
                b.TextFrame.TextFrameFormat.MarginTop = originalTopMargin;
                b.TextFrame.TextFrameFormat.MarginBottom = originalBottomMargin;
            }
        }
    }
}
