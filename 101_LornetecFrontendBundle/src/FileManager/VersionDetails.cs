/*
 * Data holder for one version of an item. The size is kept as a double in Bytes, next to the
 * parent locator and version display name. IsCurrent is nullable and stays null unless assigned.
 */
namespace Lornetec.FrontendBundle.FileManager
{
    public class VersionDetails : IVersionDetails
    {
        public double Bytes { get; set; }
        public EVersionDetailsKind Kind { get; set; }
        public string Created { get; set; }
        public IItemLocator Locator { get; set; }
        public string Modified { get; set; }
        public string DisplayName { get; set; }
        public string VersionDisplayName { get; set; }
        public string Id { get; set; }
        public IItemLocator Parent { get; set; }
        public string CreatedByName { get; set; }
        public string ModifiedByName { get; set; }
        public bool? ModificationRestricted { get; set; }
        public bool? IsCurrent { get; set; }
    }
}
