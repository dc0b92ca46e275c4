/*
 * Requests validation of a PDF at a required path and extraction of its metadata, with an optional
 * password and a flag for also checking the file content.
 */
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record PdfValidationAndMetadataRequest : RequestBase
{
    public PdfValidationAndMetadataRequest(ContextId ContextId) : base(ContextId)
    {
    }

    [DataMember]
    public required FilePath FilePath { get; init; }

    [DataMember]
    public string? Password { get; init; }

    [DataMember]
    public bool CheckFileContent { get; init; }
}
