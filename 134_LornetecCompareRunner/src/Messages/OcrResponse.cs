using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// The response from <see cref="OcrRequest"/>.
/// </summary>
[Serializable]
[DataContract]
public record OcrResponse : ResponseBase
{
    /// <summary>
    /// Location of the PDF output.
    /// </summary>
    [DataMember]
    public required FilePath PdfOutput { get; init; }

    /// <summary>
    /// License was denied to perform requested operation.
    /// </summary>
    [DataMember]
    public bool LicenseDenied { get; init; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="requestContextId"></param>
    [Newtonsoft.Json.JsonConstructor]
    public OcrResponse(string requestId, ContextId requestContextId) :
        base(requestId, requestContextId) { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="request">The original OCR request.</param>
    public OcrResponse(OcrRequest request) 
        : base(request) { }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="original"></param>
    [SetsRequiredMembers]
    protected OcrResponse(OcrResponse original) 
        : base(original)
    {
        // SetsRequiredMembers means every member must be copied here, including the non-required
        // LicenseDenied, or with-expressions and copies would reset it to false.
        PdfOutput = original.PdfOutput;
        LicenseDenied = original.LicenseDenied;
    }
}
