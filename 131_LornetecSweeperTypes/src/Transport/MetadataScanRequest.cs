using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport
{
    /// <summary>
    /// The <see cref="Path"/> is to be a path on the local filesystem and
    /// the scan is executed in this same running process.
    /// </summary>
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record MetadataScanRequest : Lornetec.Metadata.WebHost.IScanRequest
    {
        public string Path { get; set; } = "";

        public ArtefactHandle Handle { get; set; } = default;

        public PasswordResolverDto Passwords { get; set; } = new PasswordResolverDto();

        /// <summary>
        /// The interface exposes the handle as a string; reading unwraps it and writing wraps it in
        /// a new ArtefactHandle.
        /// </summary>
        string Metadata.WebHost.IScanRequest.Handle
        {
            get => this.Handle.Value;
            set => this.Handle = new ArtefactHandle(value);
        }

        Metadata.WebHost.IPasswordResolverDto Metadata.WebHost.IScanRequest.Passwords
        {
            get => this.Passwords;
            // Setting through the interface always throws, so assign the concrete Passwords
            // property instead.
            set => throw new NotSupportedException(
                "Use the concrete Passwords property");
        }
    }
}
