/*
 * Reply to a redline-to-PDF request, giving the path of the PDF produced and a requested page
 * count. Unlike the other messages shown, this record is not sealed, so it can be derived from.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages
{
    [SuppressMessage("MicrosoftCodeAnalysisCorrectness",
        "RS0016:Add public types and members to the declared API",
        Justification = "Versioned separately")]
    [DataContract, Serializable]
    public record DocxRedlineToPdfResponse : ResponseBase
    {
        [JsonConstructor]
        public DocxRedlineToPdfResponse(string requestId, ContextId requestContextId) : base(requestId,
            requestContextId)
        {
        }

        /// <summary>
        /// ResponseBase takes the ids from the request being answered.
        /// </summary>
        public DocxRedlineToPdfResponse(DocxRedlineToPdfRequest request) : base(request)
        {
        }

        [DataMember]
        public required FilePath PdfFilePath { get; init; }

        /// <summary>
        /// No constructor copies the request's PageCount, so this stays 0 unless an initializer
        /// sets it.
        /// </summary>
        [DataMember]
        public int RequestedPageCount { get; init; }
    }
}
