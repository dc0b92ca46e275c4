/*
 * Request to compare two .docx files by their text only. Both file paths are required, and the
 * context id is passed to RequestBase.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Compare.Config;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages
{
    [SuppressMessage("MicrosoftCodeAnalysisCorrectness",
        "RS0016:Add public types and members to the declared API",
        Justification = "Versioned separately")]
    [DataContract, Serializable]
    public record DocxTextOnlyCompareRequest(ContextId ContextId) : RequestBase(ContextId)
    {
        [DataMember]
        public required FilePath LeftFilePath { get; init; }
        [DataMember]
        public required FilePath RightFilePath { get; init; }
        /// <summary>
        /// Optional compare settings sent with the request. When null, no overriding config is
        /// sent.
        /// </summary>
        [DataMember]
        public DocxCompareConfig? DocxCompareConfigOverwrite { get; init; }
    }
}
