/*
 * Describes a merge job that crosses Orleans as JSON: the files to merge, the output file name,
 * which input is the main document, and an optional PDF-to-DOCX engine.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record MergeDocumentsRequest(
    ContextId ContextId) : RequestBase(ContextId)
{
    [DataMember]
    public required IList<FilePath> FilePaths { get; init; }

    [DataMember]
    public required FileName OutputFileName { get; init; }

    /// <summary>
    /// This property is not required, so it stays 0 when the JSON omits it.
    /// </summary>
    [DataMember]
    public int MainDocumentIndex { get; init; }

    [DataMember]
    public PdfToDocxConversionEngine? PdfToDocxConversionEngine { get; init; }
}
