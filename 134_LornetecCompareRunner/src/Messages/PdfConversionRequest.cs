/*
 * Describes a request to convert one source file to PDF, tied to a context id, with optional
 * redline settings, a comment visibility switch, a page count and an optional output path.
 */
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

[DataContract]
[Serializable]
public record PdfConversionRequest : RequestBase
{
    public PdfConversionRequest(ContextId ContextId) : base(ContextId)
    {
    }

    [DataMember]
    public required FilePath SourceFilePath { get; init; }

    [DataMember]
    public RedlineSettings? RedlineSettings { get; init; }

    /// <summary>
    /// Defaults to true when the object initializer leaves it unset.
    /// </summary>
    [DataMember]
    public bool ShowComments { get; init; } = true;

    [DataMember]
    public int PagesCount { get; init; }

    [DataMember]
    public FilePath? OutputPdfPath { get; init; }
}
