/*
 * Names the messages exchanged with the file manager as string constants in two nested groups,
 * Commands and Queries. Every string here is also a JSON property key in
 * IFileManagerSchemaCommands or IFileManagerSchemaQueries, so a rename must be made on both sides
 * together.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    public class FileManagerTransport
    {
        /// <summary>
        /// Three command names; the same three keys appear as properties on
        /// IFileManagerSchemaCommands.
        /// </summary>
        public static class Commands
        {
            public const string AppReady = "app.ready";
            public const string LogEvent = "log.event";
            public const string FileManagerClose = "fileManager.close";
        }

        /// <summary>
        /// Sixteen query names in "area.action" form, such as "folder.setLast". They match the
        /// sixteen keys of IFileManagerSchemaQueries one for one, though the two types declare them
        /// in different orders.
        /// </summary>
        public static class Queries
        {
            public const string ProviderGetConfig = "provider.getConfig";
            public const string ItemGetDetails = "item.getDetails";
            public const string ItemGetParent = "item.getParent";
            public const string ItemDelete = "item.delete";
            public const string ItemCreateFolder = "item.createFolder";
            public const string ItemMove = "item.move";
            public const string ItemRename = "item.rename";
            public const string ItemCopy = "item.copy";
            public const string FolderSetLast = "folder.setLast";
            public const string SelectionSelect = "selection.select";
            public const string FileSave = "file.save";
            public const string FolderPick = "folder.pick";
            public const string BookmarksGet = "bookmarks.get";
            public const string BookmarksAdd = "bookmarks.add";
            public const string BookmarksRemove = "bookmarks.remove";
            public const string RecentGet = "recent.get";
        }
    }
}
