namespace Lornetec.Sweeper.Types.Transport
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    
    /// <summary>
    /// Record type for the complete sanitization cleaning response including metadata about what was found
    /// </summary>
    [Serializable()]
    [JsonObject(NamingStrategyType=typeof(CamelCaseNamingStrategy))]
    public record CleanResponse
    {
        /// <summary>
        /// Original handle (unchanged)
        /// </summary>
        private Lornetec.Sweeper.Types.Transport.ArtefactHandle handle;
        
        /// <summary>
        /// Cleaning report (alerts)
        /// </summary>
        private Lornetec.Sweeper.Types.Transport.CleaningReportDto report = new Lornetec.Sweeper.Types.Transport.CleaningReportDto();
        
        /// <summary>
        /// Whether tracked changes were detected during cleaning
        /// </summary>
        private bool hasTrackedChanges;
        
        /// <summary>
        /// Whether comments were detected during cleaning
        /// </summary>
        private bool hasComments;
        
        /// <summary>
        /// Original handle (unchanged)
        /// </summary>
        public Lornetec.Sweeper.Types.Transport.ArtefactHandle Handle
        {
            // The handle is returned as it came in, so callers can match the result to the
            // artefact they sent.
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
        /// Cleaning report (alerts)
        /// </summary>
        public Lornetec.Sweeper.Types.Transport.CleaningReportDto Report
        {
            // Report starts as a new CleaningReportDto, so a response without a report still reads
            // as an object.
            get
            {
                return this.report;
            }
            set
            {
                this.report = value;
            }
        }
        
        /// <summary>
        /// Whether tracked changes were detected during cleaning
        /// </summary>
        public bool HasTrackedChanges
        {
            // Defaults to false, so a missing field in JSON reads the same as no tracked changes
            // found.
            get
            {
                return this.hasTrackedChanges;
            }
            // This flag is set apart from Report, so it is not worked out from the report's alerts
            // here.
            set
            {
                this.hasTrackedChanges = value;
            }
        }
        
        /// <summary>
        /// Whether comments were detected during cleaning
        /// </summary>
        public bool HasComments
        {
            // Defaults to false, so a missing field in JSON reads the same as no comments found.
            get
            {
                return this.hasComments;
            }
            set
            {
                this.hasComments = value;
            }
        }
    }
}
