/*
 * Declares the registries that collect change events at presentation, slide, paragraph and text
 * level. The presentation registry takes presentation events, is flushed, and hands out a registry
 * per slide id. A slide registry also takes paragraph and text events and shape moves, and
 * provides a separate notes registry.
 */
using Aspose.Slides;
using Lornetec.Pptx.ChangeList.Events;

#pragma warning disable 1591

namespace Lornetec.Pptx.ChangeList
{

    public interface IEventRegistry
    {
        void Add(PresentationEvent presentationEvent);
        void Flush();

        ISlideEventRegistry GetSlideEventRegistry(SlideId id);
    }

    public interface IParagraphEventRegistry
    {
        void Add(SlideEvent.ParagraphEvent paragraphEvent);
        ITextEventRegistry StartParagraph();
    }

    public interface ISlideEventRegistry : IParagraphEventRegistry, ITextEventRegistry
    {
        void Add(SlideEvent slideEvent);
        void AddMove(IShape prev, IShape curr);
        IParagraphEventRegistry GetNoteRegistry();
    }

    public interface ITextEventRegistry
    {
        void Add(SlideEvent.TextEvent textEvent);
    }
}
