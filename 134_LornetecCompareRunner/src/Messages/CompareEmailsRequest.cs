/*
 * Message asking for the files at LeftPath and RightPath to be compared, with optional redline
 * settings; CompareEmailsHandler answers it with a CompareEmailsResponse.
 */
namespace Lornetec.CompareRunner.Messages;

using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Runtime.Serialization;

[Serializable]
[DataContract]
public record CompareEmailsRequest(ContextId ContextId) : RequestBase(ContextId)
{
    [DataMember]
    public required FilePath LeftPath { get; init; }

    [DataMember]
    public required FilePath RightPath { get; init; }

    /// <summary>
    /// Optional; when null, CompareEmailsHandler uses RedlineSettings.Default.
    /// </summary>
    [DataMember]
    public RedlineSettings? RedlineSettings { get; init; }
}
