namespace Lornetec.Sweeper.Types.Transport
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    
    /// <summary>
    /// Record type for PDF conversion request
    /// </summary>
    [Serializable()]
    [JsonObject(NamingStrategyType=typeof(CamelCaseNamingStrategy))]
    public record ConvertToPdfRequest
    {
        /// <summary>
        /// Artifact handle to fetch
        /// </summary>
        private Lornetec.Sweeper.Types.Transport.ArtefactHandle handle;
        
        /// <summary>
        /// Password resolver configuration for encrypted documents
        /// </summary>
        private Lornetec.Sweeper.Types.Transport.PasswordResolverDto passwords = new Lornetec.Sweeper.Types.Transport.PasswordResolverDto();
        
        /// <summary>
        /// Artifact handle to fetch
        /// </summary>
        public Lornetec.Sweeper.Types.Transport.ArtefactHandle Handle
        {
            // Handle has no default and is null until set; JSON with no handle field leaves it
            // null.
            get
            {
                return this.handle;
            }
            set
            {
                this.handle = value;
            }
        }
        
        /// <summary>
        /// Password resolver configuration for encrypted documents
        /// </summary>
        public Lornetec.Sweeper.Types.Transport.PasswordResolverDto Passwords
        {
            // Passwords starts as a new PasswordResolverDto, so a request without it still carries
            // an object rather than null.
            get
            {
                return this.passwords;
            }
            // Assigning null replaces the default object, so readers cannot count on Passwords
            // being non-null.
            set
            {
                this.passwords = value;
            }
        }
    }
}
