using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// This message instruct the worker to perform OCR on provided document. 
/// </summary>
[Serializable]
[DataContract]
public record OcrRequest : RequestBase
{    
    /// <summary>
    /// Path to the document to perform OCR on.
    /// </summary>
    [DataMember]
    public required FilePath OriginalFilePath { get; init; }

    /// <summary>
    /// The level at which OCR results are used.
    /// </summary>
    [DataMember]
    public OcrScope Scope { get; init; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public OcrRequest(ContextId ContextId) : base(ContextId)
    {
    }
    
    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="original"></param>
    [SetsRequiredMembers]
    protected OcrRequest(OcrRequest original)
        : base(original)
    {
        // Scope is not required, so a copy that skipped it would fall back to the enum default
        // instead of the caller's choice.
        OriginalFilePath = original.OriginalFilePath;
        Scope = original.Scope;
    }

    /// <summary>
    /// Deconstructs the context id.
    /// </summary>
    /// <param name="ContextId"></param>
    public void Deconstruct(out ContextId ContextId)
    {
        // Only the context id is deconstructed, so positional patterns on this record match one
        // element.
        ContextId = base.ContextId;
    }
}
