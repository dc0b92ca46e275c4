/*
 * Response record for the single-document export, returning the result path as a plain string;
 * both constructors only forward to ResponseBase.
 */
namespace Lornetec.CompareRunner.Messages;

using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;

[Serializable]
[DataContract]
public record ExportComparisonSingleDocumentResponse : ResponseBase
{
    [DataMember]
    public required string ResultFilePath { get; set; }

    /// <summary>
    /// Newtonsoft.Json uses this constructor when deserializing, passing the request id and context
    /// id as separate values.
    /// </summary>
    [JsonConstructor]
    public ExportComparisonSingleDocumentResponse(string requestId, ContextId requestContextId)
        : base(requestId, requestContextId)
    {
    }

    /// <summary>
    /// Builds the reply from the handled request. ResultFilePath is required, so it must still be
    /// set in the initializer.
    /// </summary>
    public ExportComparisonSingleDocumentResponse(ExportComparisonSingleDocumentRequest request) : base(request)
    {
    }
}
