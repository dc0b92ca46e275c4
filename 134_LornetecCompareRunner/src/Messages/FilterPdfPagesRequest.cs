/*
 * Request record asking to keep the listed pages of a PDF and write them to an output path, within
 * a context.
 */
namespace Lornetec.CompareRunner.Messages;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

[Serializable]
[DataContract]
public record FilterPdfPagesRequest(ContextId ContextId) : RequestBase(ContextId)
{
    [DataMember]
    public required FilePath PdfPath { get; init; }

    /// <summary>
    /// Pages are taken as given; nothing here checks their range, order or duplicates.
    /// </summary>
    [DataMember]
    public required IReadOnlyList<int> Pages { get; init; }

    [DataMember]
    public required FilePath OutputPath { get; init; }
}
