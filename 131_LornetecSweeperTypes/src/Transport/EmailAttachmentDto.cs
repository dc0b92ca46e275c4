namespace Lornetec.Sweeper.Types.Transport
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    
    /// <summary>
    /// Single attachment entry for email export
    /// </summary>
    [Serializable()]
    [JsonObject(NamingStrategyType=typeof(CamelCaseNamingStrategy))]
    public record EmailAttachmentDto
    {
        /// <summary>
        /// Artefact handle to attach
        /// </summary>
        private Lornetec.Sweeper.Types.Transport.ArtefactHandle handle;
        
        /// <summary>
        /// Optional email profile identifier
        /// </summary>
        private string profileId;
        
        /// <summary>
        /// Artefact handle to attach
        /// </summary>
        public Lornetec.Sweeper.Types.Transport.ArtefactHandle Handle
        {
            // Handle has no default and stays null until set.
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
        /// Optional email profile identifier
        /// </summary>
        public string ProfileId
        {
            // Null means no profile was chosen for this attachment.
            get
            {
                return this.profileId;
            }
            set
            {
                this.profileId = value;
            }
        }
    }
}
