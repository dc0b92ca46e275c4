/*
 * Carries a request to release a set of artefact handles, with an optional abandonment reason, and
 * is serialized to JSON with camelCase property names. The typed `Handles` list is the only
 * storage. The `IAbandonArtifactRequest` view exposes it as plain strings, converting to and from
 * `ArtefactHandle` on each access.
 */
namespace Lornetec.Sweeper.Types.Transport
{
    using Lornetec.Metadata.WebHost;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    /// <summary>
    /// Request to abandon (release) artifacts
    /// </summary>
    [Serializable()]
    [JsonObject(NamingStrategyType=typeof(CamelCaseNamingStrategy))]
    public record AbandonArtifactRequest : IAbandonArtifactRequest
    {
        /// <summary>
        /// Artifact handles to release
        /// </summary>
        private System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.ArtefactHandle> handles = new System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.ArtefactHandle>();
        
        /// <summary>
        /// Optional reason for abandonment
        /// </summary>
        private Lornetec.Metadata.WebHost.EArtifactAbandonReason? reason;
        
        /// <summary>
        /// Artifact handles to release
        /// </summary>
        public System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.ArtefactHandle> Handles
        {
            get
            {
                return this.handles;
            }
            set
            {
                this.handles = value;
            }
        }
        
        /// <summary>
        /// Optional reason for abandonment
        /// </summary>
        public Lornetec.Metadata.WebHost.EArtifactAbandonReason? Reason
        {
            get
            {
                return this.reason;
            }
            set
            {
                this.reason = value;
            }
        }
        
        /// <summary>
        /// Explicit interface member, so it is reached only through an `IAbandonArtifactRequest`
        /// reference and stays apart from the typed `Handles` property.
        /// </summary>
        System.Collections.Generic.List<string> Lornetec.Metadata.WebHost.IAbandonArtifactRequest.Handles
        {
            get
            {
                // Builds a fresh list from each handle's `ToString()` on every read, so changes to
                // the returned list never reach `Handles`.
                return new System.Collections.Generic.List<string>( this.Handles.Select( handle => handle.ToString() ) );
            }
            set
            {
                // Replaces the whole typed list with one `ArtefactHandle` built from each string.
                // A null value makes `Select` throw `ArgumentNullException`.
                this.Handles = new System.Collections.Generic.List<Lornetec.Sweeper.Types.Transport.ArtefactHandle>( value.Select( handle => new Lornetec.Sweeper.Types.Transport.ArtefactHandle(handle) ) );
            }
        }
    }
}
