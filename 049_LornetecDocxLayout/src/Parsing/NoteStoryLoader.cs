/*
 * Reads the note elements of a container into a map keyed by note id, plus the blocks of the
 * separator story. The callback parses each note with a path of the form prefix/label[id], and the
 * separator with a null note id. A null container gives an empty map and null blocks.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal static class NoteStoryLoader
{
    public static (
        IReadOnlyDictionary<int, NoteModel> Notes,
        IReadOnlyList<DocumentBlock>? SystemStoryBlocks) Load(
            OpenXmlElement? container,
            string storyPrefix,
            string noteLabel,
            Func<OpenXmlElement, string, int?, IReadOnlyList<DocumentBlock>> parseNoteBlocks)
    {
        if (container is null)
        {
            return (new Dictionary<int, NoteModel>(), null);
        }

        var notes = new Dictionary<int, NoteModel>();
        IReadOnlyList<DocumentBlock>? systemStoryBlocks = null;
        foreach (var noteElement in container.Elements<FootnoteEndnoteType>())
        {
            // Elements whose id is missing or does not parse are skipped without a diagnostic.
            if (OoxmlToken.LenientInt(noteElement.Id?.InnerText) is not { } noteId)
            {
                continue;
            }

            var type = OoxmlToken.RawText(noteElement.Type);
            // If several separators appear, the last one wins; continuation separators and notices
            // are left out, and a repeated id overwrites the earlier note.
            if (type == "separator")
            {
                systemStoryBlocks = parseNoteBlocks(noteElement, $"{storyPrefix}/separator", null);
            }
            else if (type is not ("continuationSeparator" or "continuationNotice"))
            {
                notes[noteId] = new NoteModel(
                    noteId,
                    parseNoteBlocks(noteElement, $"{storyPrefix}/{noteLabel}[{noteId}]", noteId));
            }
        }

        return (notes, systemStoryBlocks);
    }
}
