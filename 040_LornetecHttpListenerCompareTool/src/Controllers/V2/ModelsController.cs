using System.ComponentModel.DataAnnotations;

using System.Text.Json;

using Microsoft.AspNetCore.Http;

using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2
{
    /// <summary>
    /// Request model for text upload as Lornetec document
    /// </summary>
    public class V2TextUploadRequest
    {
        /// <summary>
        /// Both properties default to an empty string rather than null, so a request that leaves a
        /// field out binds to an empty value.
        /// </summary>
        public string Content { get; set; } = "";
        public string Filename { get; set; } = "";
    }

    /// <summary>
    /// Request model for picking document from DMS
    /// </summary>
    public class PickFromDmsRequest
    {
        /// <summary>
        /// Defaults to an empty string when the request omits it, so callers never see null here.
        /// </summary>
        public string DmsType { get; set; } = "";
    }
}
