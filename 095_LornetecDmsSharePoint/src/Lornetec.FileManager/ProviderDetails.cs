namespace Lornetec.FileManager
{
    /// <summary>
    /// Identifies a provider to the file manager by id, display label and icon source.
    /// </summary>
    public class ProviderDetails : IProviderDetails
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string IconSrc { get; set; }

        public ProviderDetails(string id, string label, string iconSrc)
        {
            Id = id;
            Label = label;
            IconSrc = iconSrc;
        }
    }
}
