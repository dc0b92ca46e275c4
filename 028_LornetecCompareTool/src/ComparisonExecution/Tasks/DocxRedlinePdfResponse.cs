using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

/// <summary>
/// Carries only the path of the exported PDF on top of the base request and context identifiers.
/// </summary>
[Serializable]
[DataContract]
public record DocxRedlinePdfResponse(
    string RequestId,
    ContextId RequestContextId)
    : ResponseBase(RequestId, RequestContextId)
{
    [DataMember]
    public FilePath? RedlinePdfFilePath { get; init; }

    /// <summary>
    /// This replaces the record's generated ToString with the same shape, for example
    /// "DocxRedlinePdfResponse { ...base members..., RedlinePdfFilePath = x }".
    /// </summary>
    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("DocxRedlinePdfResponse");
        stringBuilder.Append(" { ");
        // PrintMembers here always returns true, so the space before the closing brace is always
        // appended.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The comma is written only when the base record printed members, so no leading ", "
        // appears when it printed none.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("RedlinePdfFilePath = ");
        // The value is cast to object so a null path prints as empty text.
        builder.Append((object)RedlinePdfFilePath);

        return true;
    }
}

/// <summary>
/// Converts runner-side <see cref="CompareRunner.Messages.DocxRedlineToPdfResponse"/> instances into the
/// desktop-local response types consumed by the comparison task pipeline.
/// </summary>
/// <remarks>
/// The same runner message is converted into two destination shapes:
/// <see cref="DocxRedlinePdfResponse"/> for the final output PDF stage and
/// <see cref="DocxViewerPdfResponse"/> for the viewer PDF.
/// </remarks>
internal static class DocxToPdfResponseExtensions
{
    /// <summary>
    /// Builds a <see cref="DocxRedlinePdfResponse"/> from a runner response. Used by
    /// <see cref="DocxRedlinePdfTask.Run(FilePath, FilePath?)"/> when handling the final output PDF.
    /// </summary>
    public static DocxRedlinePdfResponse AsDocxRedlinePdfResponse(this CompareRunner.Messages.DocxRedlineToPdfResponse response)
    {
        return new(response.RequestId, response.RequestContextId)
        {
            RedlinePdfFilePath = response.PdfFilePath,
        };
    }

    /// <summary>
    /// Builds a <see cref="DocxViewerPdfResponse"/> from a runner response. <see cref="DocxViewerPdfResponse.IsPreview"/>
    /// is derived from <see cref="CompareRunner.Messages.DocxRedlineToPdfResponse.RequestedPageCount"/>: any
    /// non-zero value marks the result as a preview.
    /// </summary>
    public static DocxViewerPdfResponse AsDocxViewerPdfResponse(this CompareRunner.Messages.DocxRedlineToPdfResponse response)
    {
        return new(response.RequestId, response.RequestContextId)
        {
            ViewerPdfFilePath = response.PdfFilePath,
            IsPreview = response.RequestedPageCount != 0,
        };
    }
}
