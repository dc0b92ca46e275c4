using System.Collections.Generic;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Details for a document returned by a file provider; the file counterpart of FolderDetails
    /// and VersionDetails. Versions lists one locator per stored version of the document.
    /// </summary>
    public class FileDetails : IFileDetails
    {
        public double Bytes { get; set; }
        public EFileDetailsKind Kind { get; set; }
        public string Created { get; set; }
        public IItemLocator Locator { get; set; }
        public string Modified { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
        public List<IItemLocator> Versions { get; set; }
        public List<IItemLocator> Linked { get; set; }
        public string? CreatedByName { get; set; }
        public string? ModifiedByName { get; set; }
        public bool? ModificationRestricted { get; set; }
    }
}
