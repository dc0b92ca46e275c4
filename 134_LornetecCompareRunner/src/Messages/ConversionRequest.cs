/*
 * Record asking for one file to be converted to a target extension, with optional settings for PDF
 * output and PDF-to-DOCX conversion. The constructor only passes the context id to the base and
 * turns comment preservation on. Every other value comes from the object initializer, which must
 * set the source path and target extension.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Aspose.Cells;
using Lornetec.Docx.Common;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Files;
using JsonConstructorAttribute = Newtonsoft.Json.JsonConstructorAttribute;
using JsonConverterAttribute = Newtonsoft.Json.JsonConverterAttribute;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record ConversionRequest : RequestBase
{
    public ConversionRequest(ContextId ContextId) : base(ContextId)
    {
        // Defaults to true. An object initializer runs after this constructor, so it can still set
        // false.
        PreserveWordCommentsInPdfConversion = true;
    }

    [DataMember]
    public required FilePath OriginalFilePath { get; init; }

    [DataMember]
    [JsonConverter(typeof(CamelCaseStringEnumConverter))]
    public required FileExtension TargetExtension { get; init; }

    [DataMember]
    public string? PlainTextFontFamily { get; init; }
    
    [DataMember]
    public bool PreserveWordCommentsInPdfConversion { get; init; }
    
    [DataMember]
    public PdfCommentDisplayHint PdfCommentDisplayHint { get; init; }
    
    /// <summary>
    /// Null when the caller supplies no save options.
    /// </summary>
    [DataMember]
    public PdfSaveOptions? PdfSaveOptions { get; init; }
    
    [DataMember]
    public bool StripPdfLineNumbers { get; init; }
    
    /// <summary>
    /// Nullable, so null means no engine was chosen.
    /// </summary>
    [DataMember]
    public PdfToDocxConversionEngine? PdfToDocxConversionEngine { get; init; }
}
