using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages
{
    /// <summary>
    /// Lists the files behind the three-pane review: one PDF per pane plus two scroll maps.
    /// </summary>
    [SuppressMessage("MicrosoftCodeAnalysisCorrectness",
        "RS0016:Add public types and members to the declared API",
        Justification = "Versioned separately")]
    [DataContract, Serializable]
    public record DocxThreePaneViewResponse : ResponseBase
    {
        /// <summary>
        /// Put together from the responses of several requests, so it answers no single request
        /// and carries no request id or context id.
        /// </summary>
        public DocxThreePaneViewResponse() : base(RequestId: null, RequestContextId: null)
        {
        }

        [DataMember]
        public required FilePath OriginalPdf { get; init; }
        [DataMember]
        public required FilePath ModifiedPdf { get; init; }
        [DataMember]
        public required FilePath RevisionPdf { get; init; }
        /// <summary>
        /// Each scroll map links one source pane to the revision pane.
        /// </summary>
        [DataMember]
        public required FilePath OriginalToRevisionScrollMap { get; init; }
        [DataMember]
        public required FilePath ModifiedToRevisionScrollMap { get; init; }
    }
}
