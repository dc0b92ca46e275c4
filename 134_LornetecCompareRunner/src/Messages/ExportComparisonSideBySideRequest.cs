/*
 * Describes one side-by-side export job: the two source file paths, their file names, the changes
 * and scrollmap files, a cover-page option and optional colors, keyed by the context id given to
 * the base request.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.PDF.Common.Exports;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// IR callback requesting that the Compare runner should run an export comparison as side by side
/// </summary>
[Serializable]
[DataContract]
public record ExportComparisonSideBySideRequest : RequestBase
{
    /// <summary>
    /// Defaults the cover-page option to true; an object initializer can still set it to false
    /// because the property is init-only.
    /// </summary>
    public ExportComparisonSideBySideRequest(ContextId ContextId) : base(ContextId)
    {
        IncludeCoverPageOption = true;
    }

    [DataMember]
    public required FilePath OriginalLeftFilePath { get; init; }
    
    [DataMember]
    public required FilePath OriginalRightFilePath { get; init; }
    
    [DataMember]
    public required FileName LeftFileName { get; init; }
    
    [DataMember]
    public required FileName RightFileName { get; init; }
    
    [DataMember]
    public required FilePath ChangesFilePath { get; init; }
    
    [DataMember]
    public required FilePath ScrollmapFilePath { get; init; }
    
    [DataMember]
    public bool IncludeCoverPageOption { get; init; }
    
    /// <summary>
    /// Nullable and not required, so it may be left out.
    /// </summary>
    [DataMember]
    public Colors? Colors { get; init; } 

    public void Deconstruct(out ContextId ContextId)
    {
        ContextId = this.ContextId;
    }
}
