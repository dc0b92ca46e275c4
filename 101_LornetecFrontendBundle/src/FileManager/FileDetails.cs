/*
 * Mutable data holder that implements IFileDetails with plain auto-properties describing one item:
 * size, timestamps kept as strings, kind, locator, display and user names, and the locators of
 * versions and linked items. Nothing is validated or defaulted, so the lists, the dictionary and
 * the nullable flags stay null until set.
 */
using System.Collections.Generic;

namespace Lornetec.FrontendBundle.FileManager
{
    public class FileDetails : IFileDetails
    {
        public Dictionary<string, string> AdditionalProperties { get; set; }
        public double Bytes { get; set; }
        public bool? CheckLockAcquired { get; set; }
        public string Created { get; set; }
        public EFileDetailsKind Kind { get; set; }
        public IItemLocator Locator { get; set; }
        public string Modified { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
        public List<IItemLocator> Versions { get; set; }
        public List<IItemLocator> Linked { get; set; }
        public string CreatedByName { get; set; }
        public string ModifiedByName { get; set; }
        public bool? ModificationRestricted { get; set; }
    }
}
