/*
 * Carries the two Excel workbook paths, the redline settings and a change-list flag for one
 * redline job, keyed by the context id passed to the base request.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public sealed record ExcelRedlineRequest : RequestBase
{
    public ExcelRedlineRequest(ContextId ContextId) : base(ContextId)
    {
    }

    [DataMember]
    public required FilePath LeftExcelFilePath { get; init; }

    [DataMember]
    public required FilePath RightExcelFilePath { get; init; }

    [DataMember]
    public required ExcelRedlineSettings RedlineSettings { get; init; }

    [DataMember]
    public required bool GenerateChangeList { get; init; }

    /// <summary>
    /// Deconstruction yields only the context id, so `var (id) = request` gives just the id and
    /// none of the paths, settings or flag.
    /// </summary>
    public void Deconstruct(out ContextId ContextId)
    {
        ContextId = this.ContextId;
    }
}
