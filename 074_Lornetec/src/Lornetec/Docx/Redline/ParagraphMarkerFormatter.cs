using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;

namespace Lornetec.Docx.Redline
{
    internal sealed class ParagraphMarkerFormatter
    {
        private readonly RedlineSettings _redlineSettings;
        private readonly StyledRunContentFormatter _runContentFormatter;

        public ParagraphMarkerFormatter(RedlineSettings redlineSettings)
        {
            _redlineSettings = redlineSettings;
            _runContentFormatter = new StyledRunContentFormatter(redlineSettings);
        }        

        /// <summary>
        /// Appends a redline pilcrow styled like the paragraph-mark revision, unless markers are
        /// turned off or the mark has no revision.
        /// </summary>
        public void Format(Paragraph paragraph)
        {
            // If we're not supposed to show, hide the pilcrow
            if (_redlineSettings.ParagraphMarkerOptions == ParagraphMarkerRevisionOptions.NoMarkup)
            {
                return;
            }

            var revision = paragraph.ParagraphMarkerRevision;

            if (revision == null)
            {
                return;
            }
            // The first paragraph of a complex field carries settings only, so it gets no visible
            // marker.
            if (IsDummyParagraphInComplexField(paragraph))
            {
                return;
            }

            var pilcrow = new RedlinePilcrow().SetRevision(revision);
            _runContentFormatter.Format(pilcrow);

            // The pilcrow is styled before being added, so it goes in already carrying the
            // revision colours.
            paragraph.Add(pilcrow);
        }

        // The paragraph is a "dummy" paragraph to convey settings to the consumer of this api.
        // We check if this is a dummy paragraph by checking if it is the first child of the containing field
        private static bool IsDummyParagraphInComplexField(Paragraph paragraph)
        {
            return paragraph.Parent is ComplexField field &&
                   paragraph == field.Elements().First();
        }
    }
}
