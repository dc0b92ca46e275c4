/*
 * Collects edit events for presentations, slides and speaker notes while a comparison runs, then
 * orders them and saves them as a compact JSON change list. Callers ask EventRegistry for a
 * registry per SlideId, which appends to lists that EventRegistry owns, and also add
 * presentation-level events directly. Flush must run after all events are in, because it builds
 * the DTO that Build writes, and Build asserts that DTO is not null. NoOpEventRegistry takes the
 * same calls and discards them, and Build then writes no file.
 */
using System.Diagnostics;
using Aspose.Slides;
using Lornetec.Docx.ChangeList.Json;
using Lornetec.Docx.Common.Settings;
using Lornetec.Pptx.ChangeList.DTO;
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json;
using Revision = Lornetec.Pptx.ChangeList.Events.EditEvent.Revision;

namespace Lornetec.Pptx.ChangeList;

public static class ChangeList
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ChangeList));

    public static void Build(IEventRegistry eventLog, FilePath outputPath)
    {
        // The stopwatch covers only serialization and the file write, and its time goes to the
        // debug log.
        var stopWatch = new Stopwatch();
        stopWatch.Start();
        switch (eventLog)
        {
            case NoOpEventRegistry:
                return;
            case EventRegistry eventRegistry:
                // Formatting.None writes the change list as one line of JSON with no indentation.
                var clStr = eventRegistry.ChangeList.AssertNotNull().ToContractJson(Formatting.None);

                File.WriteAllText(outputPath, clStr);
                Log.Debug($"Saving changelog: {stopWatch.ElapsedMilliseconds}");
                break;
            default:
                throw new InvalidCaseException(eventLog);
        }
    }

    /// <summary>
    /// Saves the change list to a temp file named pptx_changeList.json and returns its path, or
    /// returns null for the no-op registry so callers can tell that no change list exists.
    /// </summary>
    public static FilePath? Build(ITempFileFactory tempFileFactory, IEventRegistry eventLog)
    {
        switch (eventLog)
        {
            case EventRegistry eventRegistry:
                var path = tempFileFactory.FromFileName("pptx_changeList.json").FilePath;
                Build(eventRegistry, path);
                return path;
            case NoOpEventRegistry:
                return null;
            default:
                throw new ArgumentOutOfRangeException(nameof(eventLog), "Unexpected registry type " + eventLog.GetType().Name);
        }
    }
}

public class EventRegistry : IEventRegistry
{
    /// <summary>
    /// One IdManager is shared by every slide registry that comes from the same EventRegistry, so
    /// move ids are unique across all slides and count up from 0.
    /// </summary>
    internal class IdManager
    {
        private int _nextMoveId;

        public int NextMove()
        {
            var id = _nextMoveId;
            _nextMoveId++;
            return id;
        }
    }

    private readonly EventRegistry.IdManager _idManager;
    private readonly List<PresentationEvent> _presentationEvents = [];
    /// <summary>
    /// Lists are created the first time a slide is requested and are then handed out by reference,
    /// so events added through a slide registry end up here.
    /// </summary>
    private readonly Dictionary<SlideId, List<SlideEvent>> _slideEvents = [];
    private readonly RedlineSettings _redlineSettings;
    internal PptxChangeListDto? ChangeList { get; private set; }

    public EventRegistry(RedlineSettings redlineSettings)
    {
        _idManager = new EventRegistry.IdManager();
        _redlineSettings = redlineSettings;
    }

    /// <summary>
    /// Calling this again with the same id wraps the existing lists in a new registry, so events
    /// for that slide accumulate instead of being reset.
    /// </summary>
    public ISlideEventRegistry GetSlideEventRegistry(SlideId id)
    {
        if (!_slideEvents.TryGetValue(id, out var events))
        {
            events = [];
            _slideEvents.Add(id, events);
        }

        if (!_speakerNoteParagraphs.TryGetValue(id, out var noteParagraphs))
        {
            noteParagraphs = [];
            _speakerNoteParagraphs.Add(id, noteParagraphs);
        }

        return new EventRegistry.SlideEventRegistry(_idManager, events, noteParagraphs);
    }

    private readonly Dictionary<SlideId, List<NoteParagraph>> _speakerNoteParagraphs = [];

    /// <summary>
    /// Each presentation event is keyed by its own Id, and all note paragraphs of a slide become
    /// one SpeakerNote event, while slides with no paragraphs are skipped. OrderBy is a stable
    /// sort, so events that compare equal keep their concatenation order.
    /// </summary>
    private IEnumerable<KeyValuePair<SlideId, EditEvent>> OrderEvents()
    {
        var slides = _slideEvents.SelectMany(kv => kv.Value.Select(e => new KeyValuePair<SlideId, EditEvent>(kv.Key, e)));
        var noteParagraphs = _speakerNoteParagraphs.Where(kv => kv.Value.Count > 0).Select(kv => new KeyValuePair<SlideId, EditEvent>(kv.Key, new SpeakerNote(kv.Value)));

        return _presentationEvents.Select(e => new KeyValuePair<SlideId, EditEvent>(e.Id, e)).Concat(slides).Concat(noteParagraphs).OrderBy(kv => kv, new EventComparer());
    }

    internal class SlideEventRegistry : ISlideEventRegistry, IParagraphEventRegistry, ITextEventRegistry
    {
        private readonly EventRegistry.IdManager _manager;
        private readonly List<SlideEvent> _events;
        private readonly List<NoteParagraph> _speakerNotes;

        public SlideEventRegistry(IdManager manager, List<SlideEvent> events, List<NoteParagraph> notes)
        {
            _manager = manager;
            _events = events;
            _speakerNotes = notes;
        }

        public void Add(SlideEvent evt) => _events.Add(evt);

        public void Add(SlideEvent.ParagraphEvent evt)
        {
            // Unchanged paragraphs go through StartParagraph, which returns this registry, so
            // their text events still land in the slide's list.
            Assert.That(evt.Change != Revision.Match, "Aligned paragraphs are expected to be handled using StartParagraph()");
            _events.Add(evt);
        }

        /// <summary>
        /// A move is stored as two events that share one id, with MoveFrom before MoveTo, so the
        /// pair can be matched later.
        /// </summary>
        public void AddMove(IShape prev, IShape curr)
        {
            var id = _manager.NextMove();
            Add(SlideEvent.ShapeMoveFrom.From(id, prev, curr));
            Add(new SlideEvent.ShapeMoveTo(id, curr));
        }

        public void Add(SlideEvent.TextEvent evt)
        {
            // Text that matches is dropped, and only changed text is recorded for slides.
            if (evt.Change != Revision.Match)
            {
                _events.Add(evt);
            }
        }

        /// <summary>
        /// The note registry writes into this slide's speaker-note list, which is the list that
        /// OrderEvents reads.
        /// </summary>
        public IParagraphEventRegistry GetNoteRegistry() => new EventRegistry.NoteEventRegistry(_speakerNotes);

        public ITextEventRegistry StartParagraph() => this;
    }

    internal class NoteEventRegistry : IParagraphEventRegistry
    {
        private readonly List<NoteParagraph> _paragraphs;

        public NoteEventRegistry(List<NoteParagraph> paragraphs)
        {
            _paragraphs = paragraphs;
        }

        /// <summary>
        /// Only whole-paragraph changes are accepted here. The effective text becomes one entry
        /// with the paragraph's revision, and the paragraph is added even when that text is empty.
        /// </summary>
        public void Add(SlideEvent.ParagraphEvent paragraphEvent)
        {
            switch (paragraphEvent)
            {
                case SlideEvent.ParagraphChange change:
                    var paragraph = new NoteParagraph(change.Change);
                    change.GetEffectiveText().AddEntry(paragraph, change.Change);
                    _paragraphs.Add(paragraph);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(paragraphEvent));
            }
        }

        /// <summary>
        /// The paragraph is added to the list with revision Match before any of its text, so
        /// paragraphs stay in call order while the returned registry fills them.
        /// </summary>
        public ITextEventRegistry StartParagraph()
        {
            var noteEditParagraph = new NoteParagraph(Revision.Match);
            _paragraphs.Add(noteEditParagraph);
            return new EventRegistry.NoteTextRegistry(noteEditParagraph);
        }
    }

    internal class NoteTextRegistry : ITextEventRegistry
    {
        private readonly NoteParagraph _content;

        public NoteTextRegistry(NoteParagraph content)
        {
            _content = content;
        }

        public void Add(SlideEvent.TextEvent change)
        {
            switch (change)
            {
                // Null portion text is skipped, and AddEntry also skips empty text.
                case SlideEvent.TextChange { Portion: var portion, Change: var revision }:
                    portion.Text?.AddEntry(_content, revision);
                    break;
                case SlideEvent.TextDelIns textDelIns:
                    textDelIns.Del.Text?.AddEntry(_content, Revision.Delete);
                    textDelIns.Ins.Text?.AddEntry(_content, Revision.Insert);
                    break;
                case SlideEvent.MarkerChange { Marker: var marker, Change: var revision }:
                    if (!marker.Text.IsNullOrEmpty())
                    {
                        // A space follows the marker text and shares its revision, so the marker
                        // is separated from the text after it.
                        _content.Add($"{marker.Text} ", revision);
                    }
                    break;
                case SlideEvent.MarkerDelIns markerDelIns:
                    markerDelIns.Del.Text?.AddEntry(_content, Revision.Delete);
                    markerDelIns.Ins.Text?.AddEntry(_content, Revision.Insert);
                    // After a deleted or inserted marker, one unchanged space is added, so the
                    // separator is not shown as a change.
                    _content.Add(" ", Revision.Match);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(change));
            }
        }
    }

    public void Add(PresentationEvent presentationEvent) => _presentationEvents.Add(presentationEvent);

    public void Flush()
    {
        // Each call rebuilds the change list from every event recorded so far and replaces the
        // previous result.
        ChangeList = ChangeListDtoBuilder.Build(OrderEvents(), _redlineSettings);
    }
}

internal class EventComparer : IComparer<KeyValuePair<SlideId, EditEvent>>
{
    /// <summary>
    /// Sorts by slide index first. Within a slide, presentation events come first, slide events use
    /// their own ordering, and the speaker note comes last. For example, a note and a shape event
    /// on slide 2 return 1, so the note sorts after the shape event.
    /// </summary>
    public int Compare(KeyValuePair<SlideId, EditEvent> p, KeyValuePair<SlideId, EditEvent> q)
    {
        if (p.Key.Id.CompareTo(q.Key.Id) != 0)
        {
            return p.Key.Id.CompareTo(q.Key.Id);
        }

        return (p.Value, q.Value) switch
        {
            (PresentationEvent, PresentationEvent) => 0,
            (PresentationEvent, _) => -1,
            (_, PresentationEvent) => 1,
            (SpeakerNote, SpeakerNote) => 0,
            (SpeakerNote, _) => 1,
            (_, SpeakerNote) => -1,
            (SlideEvent l, SlideEvent r) => l.CompareTo(r),
            _ => 0
        };
    }
}

public class NoOpEventRegistry : IEventRegistry
{
    /// <summary>
    /// One shared instance serves every caller, because the no-op registry holds no state.
    /// </summary>
    public static readonly NoOpEventRegistry Instance = new();

    internal class NoOpSlideEventRegistry : ISlideEventRegistry, IParagraphEventRegistry, ITextEventRegistry
    {
        public void Add(SlideEvent slideEvent) {}
        public void Add(SlideEvent.TextEvent slideEvent) {}

        public void Add(SlideEvent.ParagraphEvent slideEvent) {}

        public void AddMove(IShape prev, IShape curr) {}

        /// <summary>
        /// It returns itself for text and note registries, so every nested call is discarded as
        /// well.
        /// </summary>
        public ITextEventRegistry StartParagraph() => this;
        public IParagraphEventRegistry GetNoteRegistry() => this;
    }

    private static readonly NoOpSlideEventRegistry Registry = new();
    public void Add(PresentationEvent presentationEvent) { }

    public ISlideEventRegistry GetSlideEventRegistry(SlideId id) => Registry;

    public void Flush() { }
}

public readonly record struct SlideId(int Id)
{
    public static SlideId From(ISlide slide)
    {
        // The index is zero-based and relative to the first slide number. For example,
        // FirstSlideNumber 1 and SlideNumber 3 give Id 2.
        var id = slide.SlideNumber - slide.Presentation.FirstSlideNumber;

        Assert.That(id >= 0, "idx >= 0");
        return new SlideId(id);
    }

    /// <summary>
    /// Uses the invariant culture so the string form of an id is the same in every locale.
    /// </summary>
    public static implicit operator string(SlideId id) =>
        id.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
