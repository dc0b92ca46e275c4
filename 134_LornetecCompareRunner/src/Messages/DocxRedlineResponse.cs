/*
 * Reply to a redline request, giving the redline base file path, the redline file path and a
 * status for revised lines, and serialized through both DataContract and Newtonsoft.Json. One
 * constructor takes the ids directly for deserialization, and the other two copy the ids from the
 * request being answered. Every constructor sets RevisedLineStatus to NotApplicable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Redline;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages
{
    [SuppressMessage("MicrosoftCodeAnalysisCorrectness",
        "RS0016:Add public types and members to the declared API",
        Justification = "Versioned separately")]
    [DataContract, Serializable]
    public sealed record DocxRedlineResponse : ResponseBase
    {
        /// <summary>
        /// Newtonsoft.Json builds the record through this constructor, passing the request id and
        /// context id read from the message.
        /// </summary>
        [JsonConstructor]
        public DocxRedlineResponse(
            string requestId,
            ContextId requestContextId) : base(requestId, requestContextId)
        {
            RevisedLineStatus = RevisedLineStatus.NotApplicable;
        }

        public DocxRedlineResponse(DocxRedlineRequest request) : base(request)
        {
            RevisedLineStatus = RevisedLineStatus.NotApplicable;
        }
        
        public DocxRedlineResponse(DocxRedlineFromBaseRequest request) : base(request)
        {
            RevisedLineStatus = RevisedLineStatus.NotApplicable;
            // Only the from-base request carries a base path. The property is required and this
            // constructor has no SetsRequiredMembers, so callers must still set it in an object
            // initializer, and that value replaces this one.
            RedlineBaseFilePath = request.DocxRedlineBase;
        }

        [DataMember]
        public required FilePath RedlineBaseFilePath { get; init; }
        [DataMember]
        public required FilePath RedlineFilePath { get; init; }
        [DataMember]
        public RevisedLineStatus RevisedLineStatus { get; init; }
    }
}
