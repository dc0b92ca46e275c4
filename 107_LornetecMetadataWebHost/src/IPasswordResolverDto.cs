/*
 * Wraps a list of IPasswordDto entries under the passwords key.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IPasswordResolverDto
    {
        /// <summary>
        /// IPostprocessedExportRequest and IScanRequest both carry this type in their passwords
        /// member.
        /// </summary>
        [JsonProperty("passwords", NullValueHandling = NullValueHandling.Ignore)]
        List<IPasswordDto> Passwords { get; set; }
    }
}
