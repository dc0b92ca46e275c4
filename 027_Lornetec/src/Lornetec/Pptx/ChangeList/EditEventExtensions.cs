/*
 * Adds a string to a note paragraph with the given revision and skips null or empty text, so no
 * empty entries are recorded.
 */
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.ChangeList;

internal static class EditEventExtensions
{
    public static void AddEntry(this string text, NoteParagraph paragraph, EditEvent.Revision revision)
    {
        if(text.IsNullOrEmpty())
        {
            return;
        }

        paragraph.Add(text, revision);
    }
}
