namespace Lornetec.Sweeper.Types.Transport
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Options controlling email export formatting
    /// </summary>
    [Serializable()]
    [JsonObject(NamingStrategyType=typeof(CamelCaseNamingStrategy))]
    public record EmailExportOptions
    {
        /// <summary>
        /// Email subject
        /// </summary>
        private string subject;
        
        /// <summary>
        /// Email body/message
        /// </summary>
        private string message;
        
        /// <summary>
        /// Additional attachments to include
        /// </summary>
        private System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.EmailAttachmentDto> attachments = new System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.EmailAttachmentDto>();
        
        /// <summary>
        /// Email subject
        /// </summary>
        public string Subject
        {
            // Subject has no default and stays null unless set.
            get
            {
                return this.subject;
            }
            set
            {
                this.subject = value;
            }
        }
        
        /// <summary>
        /// Email body/message
        /// </summary>
        public string Message
        {
            // Message has no default and stays null unless set.
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }
        
        /// <summary>
        /// Additional attachments to include
        /// </summary>
        public System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.EmailAttachmentDto> Attachments
        {
            // Starts empty, so by default no extra attachments are added.
            get
            {
                return this.attachments;
            }
            // The list is stored as given, not copied, so a null here reaches readers of
            // Attachments.
            set
            {
                this.attachments = value;
            }
        }
    }
}
