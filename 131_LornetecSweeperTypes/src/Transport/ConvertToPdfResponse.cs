namespace Lornetec.Sweeper.Types.Transport
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Record type for PDF conversion response
    /// </summary>
    [Serializable()]
    [JsonObject(NamingStrategyType=typeof(CamelCaseNamingStrategy))]
    public record ConvertToPdfResponse
    {
        /// <summary>
        /// Original handle
        /// </summary>
        private Lornetec.Sweeper.Types.Transport.ArtefactHandle handle;
        
        /// <summary>
        /// Path or URL to the generated PDF
        /// </summary>
        private string outputPath = "";
        
        /// <summary>
        /// Issues discovered during PDF conversion
        /// </summary>
        private System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.IssueDto> issues = new System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.IssueDto>();
        
        /// <summary>
        /// Original handle
        /// </summary>
        public Lornetec.Sweeper.Types.Transport.ArtefactHandle Handle
        {
            // This is the handle of the source document, kept so the caller can match the result
            // to its request.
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
        /// Path or URL to the generated PDF
        /// </summary>
        public string OutputPath
        {
            // Starts as an empty string, so an unset path reads as "" rather than null.
            get
            {
                return this.outputPath;
            }
            set
            {
                this.outputPath = value;
            }
        }
        
        /// <summary>
        /// Issues discovered during PDF conversion
        /// </summary>
        public System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.IssueDto> Issues
        {
            // Starts empty; an empty list means conversion reported no issues, not that issues
            // were unknown.
            get
            {
                return this.issues;
            }
            // The list is stored as given, so a null here reaches readers of Issues.
            set
            {
                this.issues = value;
            }
        }
    }
}
