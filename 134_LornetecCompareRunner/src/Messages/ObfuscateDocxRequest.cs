using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// This message takes an original and a modified <c>.docx</c> document and obfuscates them.
/// </summary>
[Serializable]
[DataContract]
public sealed record ObfuscateDocxRequest : RequestBase
{
    /// <summary>
    /// Path to the original <c>.docx</c> file.
    /// </summary>
    [DataMember]
    public required FilePath OriginalFilePath { get; init; }

    /// <summary>
    /// Path to the modified <c>.docx</c> file.
    /// </summary>
    [DataMember]
    public required FilePath ModifiedFilePath { get; init; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public ObfuscateDocxRequest(ContextId ContextId) : base(ContextId)
    {
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="original"></param>
    [SetsRequiredMembers]
    private ObfuscateDocxRequest(ObfuscateDocxRequest original)
        : base(original)
    {
        // SetsRequiredMembers promises the compiler every required member is set, so both paths
        // must be copied here; a new required member must be added too.
        OriginalFilePath = original.OriginalFilePath;
        ModifiedFilePath = original.ModifiedFilePath;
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
