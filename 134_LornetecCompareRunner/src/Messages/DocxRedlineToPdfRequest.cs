/*
 * Request to render a redline .docx to PDF, with its context id passed to RequestBase. Only the
 * source .docx path is required. The output path, redline settings and change list path may stay
 * null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages
{
    [SuppressMessage("MicrosoftCodeAnalysisCorrectness",
        "RS0016:Add public types and members to the declared API",
        Justification = "Versioned separately")]
    [DataContract, Serializable]
    public sealed record DocxRedlineToPdfRequest(ContextId ContextId) : RequestBase(ContextId)
    {
        [DataMember]
        public required FilePath DocxRedlineFilePath { get; init; }
        [DataMember]
        public FilePath? OutputPdfPath { get; init; }
        [DataMember]
        public RedlineSettings? RedlineSettings { get; init; }
        /// <summary>
        /// Both flags are false unless set, so comments and hidden text stay off by default.
        /// </summary>
        [DataMember]
        public bool ShowComments { get; init; } = false;
        [DataMember]
        public bool ShowHiddenText { get; init; }
        /// <summary>
        /// Stays 0 unless the sender sets it.
        /// </summary>
        [DataMember]
        public int PageCount { get; init; } = 0;
        [DataMember] 
        public FilePath? ChangeListPath { get; init; }
    }
}
