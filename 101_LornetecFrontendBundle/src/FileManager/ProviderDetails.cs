/*
 * Holds a provider's id, display label and icon source, which the constructor sets together; the
 * public setters still allow later changes.
 */
namespace Lornetec.FrontendBundle.FileManager
{
    public class ProviderDetails : IProviderDetails
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string IconSrc { get; set; }
        
        public ProviderDetails(string id, string label, string iconSrc)
        {
            this.Id = id;
            
            this.Label = label;
            
            this.IconSrc = iconSrc;
        }
    }
}
