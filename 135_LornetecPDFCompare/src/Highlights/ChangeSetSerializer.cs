/*
 * Reads a changes file as UTF-8 JSON and turns it into a change set. It accepts either the
 * version-2-plus object layout, which carries changes and moves, or an older bare array of
 * changes, which yields no moves.
 */
using System.Text;
using Lornetec.Json;
using Lornetec.PDF.Compare.Changes;
using Newtonsoft.Json;

namespace Lornetec.PDF.Compare.Highlights;

public static class ChangeSetSerializer
{
    public static ChangeSet DeserializeChanges(string changesFilePath)
    {
        var fileContent = File.ReadAllText(changesFilePath, Encoding.UTF8);

        if (ChangeSet.CheckIfChangesAreVersion2Plus(fileContent))
        {
            var changeSetVersion2Plus = JsonExtensions.FromJson<ChangeSet>(fileContent);
            var loadedChanges = changeSetVersion2Plus.Changes;
            // Ignored regions are reset to empty rather than taken from the parsed object.
            var ignoredRegions = IgnoredRegions.Empty;
            var loadedMoves = changeSetVersion2Plus.Moves;
            return new ChangeSet(loadedChanges, ignoredRegions, loadedMoves);
        }
        else
        {
            var loadedChanges = JsonExtensions.FromJson<Change[]>(fileContent);
            return new ChangeSet(loadedChanges, IgnoredRegions.Empty, Array.Empty<SerializedMove>());
        }
    }
}
