using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// The response from <see cref="PdfCompareRequest"/>.
/// </summary>
[Serializable]
[DataContract]
public record PdfCompareResponse : ResponseBase
{
    /// <summary>
    /// Path to the comparison changes output file.
    /// </summary>
    [DataMember]
    public required FilePath ChangesPath { get; init; }

    /// <summary>
    /// Path to the scroll map output file.
    /// </summary>
    [DataMember]
    public required FilePath ScrollMapPath { get; init; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="requestContextId"></param>
    [Newtonsoft.Json.JsonConstructor]
    public PdfCompareResponse(string requestId, ContextId requestContextId) :
        base(requestId, requestContextId) { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="request">The original pdf comparison request.</param>
    public PdfCompareResponse(PdfCompareRequest request) 
        : base(request) { }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="original"></param>
    [SetsRequiredMembers]
    protected PdfCompareResponse(PdfCompareResponse original) 
        : base(original)
    {
        // SetsRequiredMembers requires both output paths to be copied, since callers of
        // with-expressions get no compiler check for them.
        ChangesPath = original.ChangesPath;
        ScrollMapPath = original.ScrollMapPath;
    }
}
