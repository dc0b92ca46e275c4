using System;
using Aspose.Slides;
using Lornetec.Pptx.ChangeList;
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Ranges;
using Paragraph = Aspose.Slides.Paragraph;
using EditEvent = Lornetec.Pptx.ChangeList.Events.EditEvent;

namespace Lornetec.Pptx.Redline.Comparison
{
    /// <summary>
    /// Aspose Slide speaker notes adapter for TextFrameComparer.
    /// Provides logic for inserting notes slides when no notes exist in one presentation,
    /// and generating correct Events for the right-hand presentation anchor.
    /// </summary>
    internal class SpeakerNotesComparer
    {
        private readonly PowerPointRedlineConfig Config;

        private readonly TextFrameComparer TextFrameComparer;

        public SpeakerNotesComparer(PowerPointRedlineConfig config)
        {
            Config = config;

            TextFrameComparer = new TextFrameComparer(config);
        }

        public void Compare(INotesSlideManager left, INotesSlideManager rightResult, IParagraphEventRegistry registry)
        {
            if (!Config.CompareSpeakerNotes) return;

            // When neither side has a notes slide there is nothing to compare, so no notes slide
            // is added to either presentation.
            if (left.NotesSlide == null && rightResult.NotesSlide == null) return;

            // Once one side has notes, both sides are given a notes text frame so the other side's
            // text shows up as wholly inserted or deleted.
            ITextFrame forLeft = Ensure(left);
            ITextFrame forRightResult = Ensure(rightResult);

            TextFrameComparer.Compare(forLeft, forRightResult, registry);
        }

        /// <summary>
        /// Returns a notes text frame for b and adds a notes slide if b has none, so this changes
        /// the presentation it is given.
        /// </summary>
        private static ITextFrame Ensure(INotesSlideManager b)
        {
            // acknowledge that Aspose does not properly handle empty but present notes slide.
            // in case of empty slide, attempt to remove it first.
            if (b.NotesSlide != null && b.NotesSlide.NotesTextFrame == null)
                b.RemoveNotesSlide();

            // A notes slide that had no text frame was removed just above, so this adds a fresh
            // one in its place.
            return (b.NotesSlide ?? b.AddNotesSlide()).NotesTextFrame;
        }
    }
}
