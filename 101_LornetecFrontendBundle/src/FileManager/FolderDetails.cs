/*
 * Data holder for one folder: its identity, locator, timestamps and author names as strings,
 * restriction flags, kind and search fields. It has no logic.
 */
using System.Collections.Generic;

namespace Lornetec.FrontendBundle.FileManager
{
    public class FolderDetails : IFolderDetails
    {
        public bool? ContentModificationRestricted { get; set; }
        /// <summary>
        /// Children are held as locators, not detail objects. The list is never created here, so it
        /// is null until assigned.
        /// </summary>
        public List<IItemLocator> Children { get; set; }
        public EFolderDetailsKind Kind { get; set; }
        public string Created { get; set; }
        public IItemLocator Locator { get; set; }
        public string Modified { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
        public string CreatedByName { get; set; }
        public string ModifiedByName { get; set; }
        public bool? ModificationRestricted { get; set; }
        public EFolderDetailsSubKind? SubKind { get; set; }
        public string SearchMessage { get; set; }
        public EFolderDetailsSearchMode? SearchMode { get; set; }
    }

}
