/*
 * Turns a sequence of slide-keyed edit events into one PptxChangeListDto. Build creates a fresh
 * builder, walks the events in order and picks a handler by event type, and each handler emits
 * operation records that refer to tokens by id. Every MakeToken overload ends in one shared step
 * that appends a token to documentTokens and returns its id, so ids follow the order in which
 * tokens are created. Speaker-note events go to notes, and all other event types go to operations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Json.DTO.MarkupScheme;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.Pptx.ChangeList.DTO;

internal class ChangeListDtoBuilder
{
    /// <summary>
    /// Each token's id comes from this list's count just before it is appended, so an id equals the
    /// token's index here.
    /// </summary>
    readonly List<PptxTokenDto> documentTokens = new List<PptxTokenDto>();
    readonly List<OperationDto> operations = new List<OperationDto>();
    readonly List<NoteDto> notes = new List<NoteDto>();


    /// <summary>
    /// Instances exist only inside Build, so every build starts with empty lists.
    /// </summary>
    ChangeListDtoBuilder()
    {
    }

    internal static PptxChangeListDto Build(IEnumerable<KeyValuePair<SlideId, EditEvent>> events, Docx.Common.Settings.RedlineSettings settings)
    {
        var builder = new ChangeListDtoBuilder();
        builder.ProcessEvents(events);

        return new PptxChangeListDto
        {
            DocumentTokens = builder.documentTokens,
            Operations = builder.operations,
            Notes = builder.notes,
            InlineMarkupScheme = settings.ToDto()
        };
    }

    void ProcessEvents(IEnumerable<KeyValuePair<SlideId, EditEvent>> events)
    {
        foreach (var (slide, evt) in events)
            ProcessEvent(slide, evt);
    }

    void ProcessEvent(SlideId slide, EditEvent evt)
    {
        // MoveEvent is tested before SlideEvent because it is a SlideEvent too; with these cases
        // swapped, moves would fall into the general slide handler. Any unknown event type throws.
        switch (evt)
        {
            case PresentationEvent pres:
                Process(pres);
                break;
            case SlideEvent.MoveEvent move:
                Process(slide, move);
                break;
            case SlideEvent s:
                Process(slide, s);
                break;
            case SpeakerNote notes:
                Process(slide, notes);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(evt), evt, "Unexpected event type " + evt.GetType().Name);
        }
    }

    /// <summary>
    /// Presentation-level events ignore the slide, and their token takes its regions from the event
    /// itself, with no text or font.
    /// </summary>
    void Process(PresentationEvent evt)
    {
        var tokenId = MakeToken(contentType: evt.ToContentType(), regions: evt.ToRegions(), text: null, font: null);
        var operation = new OperationDto(Type: evt.Change.ToOperationType(), Author: "")
        {
            TokenId = tokenId
        };
        operations.Add(operation);
    }

    /// <summary>
    /// The initializer runs in order (TokenId, then DeletionTokenId, then InsertionTokenId), and
    /// each call that makes a token appends one. For a TextDelIns, TokenId is null and the deleted
    /// portion's token gets a lower id than the inserted one. Each helper returns null for cases it
    /// does not handle.
    /// </summary>
    void Process(SlideId slide, SlideEvent evt)
    {
        var operation = new OperationDto(Type: evt.Change.ToOperationType(), Author: "")
        {
            TokenId = MakeTokenId(slide: slide, evt: evt),
            DeletionTokenId = MakeDeletionTokenId(slide: slide, evt: evt),
            InsertionTokenId = MakeInsertionTokenId(slide: slide, evt: evt),
        };
        operations.Add(operation);
    }

    /// <summary>
    /// A move becomes an outer operation holding one sub-operation, and both carry the same move
    /// name. A move-from and a move-to with equal MoveId therefore share a name, and other
    /// MoveEvent types get a null name.
    /// </summary>
    void Process(SlideId slide, SlideEvent.MoveEvent evt)
    {
        var evtType = evt.Change.ToOperationType();
        var id = MakeTokenId(slide: slide, evt: evt);
        var moveName = GetFullId(evt);
                
        var op = new OperationDto(Type: evtType, Author: "") { TokenId = id, MoveName = moveName };
            
        var move = new OperationDto(Type: evtType, Author: "") { MoveName = moveName, SubOperations = [op] };
            
        operations.Add(move);
    }

    void Process(SlideId slide, SpeakerNote noteEvent)
    {
        // A paragraph with two content runs yields three operations: one text token per run, then
        // one break token for the paragraph marker.
        IEnumerable<OperationDto> ParagraphOperations(NoteParagraph paragraph)
        {
            foreach (var textOp in paragraph.Content)
            {
                var tokenId = MakeToken(contentType: ContentType.Text, regions: null, text: textOp.Text, font: null);
                yield return new OperationDto(Type: textOp.Change.ToOperationType(), Author: "")
                {
                    TokenId = tokenId
                };
            }

            yield return RevisionOp(paragraph.MarkerChange);
        }

        // SelectMany is lazy, and ToArray is what runs it, so the note's tokens are created here
        // in paragraph order.
        var ops = noteEvent.Paragraphs.SelectMany(ParagraphOperations);
        notes.Add(new NoteDto(PageIndex: slide.Id, Operations: ops.ToArray()));
    }

    OperationDto RevisionOp(EditEvent.Revision paragraphMarkerChange)
    {
        var type = paragraphMarkerChange.ToOperationType();
        return new OperationDto(Type: type, Author: "")
        {
            TokenId = MakeToken(contentType: ContentType.Break, regions: null, text: null, font: null)
        };
    }

    /// <summary>
    /// Del/ins events are the only cases that return null here, so no token is appended for them.
    /// </summary>
    string MakeTokenId(SlideId slide, SlideEvent evt)
        => evt switch
        {
            // this op has 2 additional token ids
            SlideEvent.TextDelIns => null,
            SlideEvent.MarkerDelIns => null,


            SlideEvent.TextChange textChange => MakeToken(slide, textChange.Portion),
            SlideEvent.ParagraphChange paragraphChange =>
                MakeToken(paragraphChange.ToContentType(), paragraphChange.ToRegions(slide), paragraphChange.GetEffectiveText(), null),
            SlideEvent.MarkerChange markerChange => MakeToken(slide, markerChange.Anchor, markerChange.Marker),
            _ => MakeToken(evt.ToContentType(), evt.ToRegions(slide), evt.Text, null),
        };

    string MakeInsertionTokenId(SlideId slide, SlideEvent evt)
        => evt switch
        {
            SlideEvent.TextDelIns delIns => MakeToken(slide, delIns.Ins),
            SlideEvent.MarkerDelIns delIns => MakeToken(slide, delIns.Anchor, delIns.Ins),
            _ => null,
        };

    static string GetFullId(SlideEvent.MoveEvent evt)
        => evt switch
        {
            SlideEvent.ShapeMoveFrom from => "mov" + from.MoveId.IntToShortHexString(),
            SlideEvent.ShapeMoveTo to => "mov" + to.MoveId.IntToShortHexString(),
            _ => null
        };
    
    string MakeDeletionTokenId(SlideId slide, SlideEvent evt)
        => evt switch
        {
            SlideEvent.TextDelIns delIns => MakeToken(slide, delIns.Del),
            SlideEvent.MarkerDelIns delIns => MakeToken(slide, delIns.Anchor, delIns.Del),
            _ => null,
        };

    /// <summary>
    /// Symbol portions become Symbol tokens whose font must be non-null, while plain text gets the
    /// Text type and no font. The region is the portion's single rectangle on the slide.
    /// </summary>
    string MakeToken(SlideId slide, PortionRef portion)
    {
        var contentType = portion.IsSymbol() ? ContentType.Symbol : ContentType.Text;
        var region = Region.From(slide.Id, portion.GetRect().ToEnumerable());
        var font = contentType == ContentType.Symbol ? portion.GetSymbolFont().AssertNotNull() : null;
        return MakeToken(contentType: contentType, [region], text: portion.Portion.GetEffectiveText(), font: font);
    }

    /// <summary>
    /// List markers become Numbering tokens that carry the marker text in Value rather than Text.
    /// The rectangle is found from the marker relative to its anchor.
    /// </summary>
    string MakeToken(SlideId slide, Anchor anchor, SlideEvent.ListMarker marker)
    {
        var region = Region.From(slide.Id, marker.GetRect(anchor).ToEnumerable());
        return MakeToken([region], tokenId => new PptxTokenInfoDto(tokenId, ContentType.Numbering)
        {
            Value = marker.Text
        });
    }

    string MakeToken(ContentType contentType, IReadOnlyList<Region> regions, string text, string font)
        => MakeToken(regions, tokenId => new PptxTokenInfoDto(tokenId, contentType)
        {
            Text = text,
            Font = font,
        });


    /// <summary>
    /// With ten tokens stored, the next id is IntToShortHexString of 10, and the first id is made
    /// from 0.
    /// </summary>
    string MakeNextId() => (documentTokens.Count).IntToShortHexString();

    /// <summary>
    /// The id is made before the info so that buildInfo can embed it. The count rises only after
    /// Add, so the next call gets a new id.
    /// </summary>
    string MakeToken(IReadOnlyList<Region> regions, Func<string, PptxTokenInfoDto> buildInfo)
    {
        var tokenId = MakeNextId();
        var info    = buildInfo(tokenId);

        var token = new PptxTokenDto(Token: info, Regions: regions);
        documentTokens.Add(token);
        return tokenId;
    }
}
