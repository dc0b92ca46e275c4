/*
 * Lets Orleans serialize message types by replacing each value with a JsonSurrogate whose only
 * field is the value's Newtonsoft.Json text. Orleans calls ConvertToSurrogate when it writes a
 * value and ConvertFromSurrogate when it reads one, so every message crosses as a JSON string and
 * is rebuilt on the far side. Both directions pass
 * RequestBaseJsonConverter.SpecifiedSubclassConversion as the serializer settings, and the two
 * calls have to stay paired for text written by one side to read back on the other. Each sealed
 * subclass closes the abstract base over one message type and carries [RegisterConverter] so
 * Orleans can find it.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;
using Orleans;
using Orleans.Serialization;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Base class that can be used by subclasses to provide Orleans surrogate converters.
/// This can be useful if you can't use the Orleans source generator directly - for example if 
/// messages reside in a shared project that can't take a dependency on the Orleans source generator or Orleans serializers.
/// This class uses Newtonsoft.Json to perform both serialization and deserialization of the original type.
/// </summary>
/// <typeparam name="T">The (final) type being serialized.</typeparam>
/// <remarks>
/// Yes, this is fairly horribly inefficient, and an alternative option is to use the source generator more directly.
/// That said... this is more ergonomic. And, it seems to work...
/// </remarks>
public abstract class JsonConverterBase<T> : IConverter<T, JsonSurrogate<T>>
{
    /// <summary>
    /// Converts a json surrogate value to its original value.
    /// </summary>
    /// <param name="s">The surrogate.</param>
    /// <returns>The json deserialized value.</returns>
    public T ConvertFromSurrogate(in JsonSurrogate<T> s)
    {
        // Parses the surrogate's text back into T under the same settings ConvertToSurrogate wrote
        // it with. A surrogate holding the text null yields default(T), which is null for a
        // reference type. A surrogate whose Json property is itself null, as in a default
        // JsonSurrogate, makes JsonConvert throw rather than return a value.
        return JsonConvert.DeserializeObject<T>(s.Json, RequestBaseJsonConverter.SpecifiedSubclassConversion);
    }

    /// <summary>
    /// Converts a value to its json surrogate.
    /// </summary>
    /// <param name="v">The value.</param>
    /// <returns>The surrogate holding the json serialized value.</returns>
    public JsonSurrogate<T> ConvertToSurrogate(in T v)
    {
        // Serializes the whole value into one string, and the surrogate's [Id(0)] Json property is
        // all that Orleans writes for it. A null reference-type value becomes the text null, which
        // ConvertFromSurrogate turns back into null, so null values survive the round trip.
        return new JsonSurrogate<T>()
        {
            Json = JsonConvert.SerializeObject(v, RequestBaseJsonConverter.SpecifiedSubclassConversion)
        };
    }
}

/// <summary>
/// [RegisterConverter] marks the class for Orleans to discover. Without the attribute, Orleans
/// would not pick this class up as the converter for ContextId.
/// </summary>
[RegisterConverter]
public sealed class ContextIdConverter : JsonConverterBase<ContextId>;

/// <summary>
/// Request converters start here. The generic base is abstract, so each message type needs its own
/// concrete, registered subclass like this one rather than one shared registration.
/// </summary>
[RegisterConverter]
public sealed class AnnotateMetadataRequestConverter : JsonConverterBase<AnnotateMetadataRequest>;

[RegisterConverter]
public sealed class CancellationRequestConverter : JsonConverterBase<CancellationRequest>;

[RegisterConverter]
public sealed class OneToManyCombinedDeparturesTableRequestConverter : JsonConverterBase<OneToManyCombinedDeparturesTableRequest>;

[RegisterConverter]
public sealed class TimelineCombinedDeparturesTableRequestConverter : JsonConverterBase<TimelineCombinedDeparturesTableRequest>;

[RegisterConverter]
public sealed class ConversionRequestConverter : JsonConverterBase<ConversionRequest>;

[RegisterConverter]
public sealed class DocumentMetadataRequestConverter : JsonConverterBase<DocumentMetadataRequest>;

[RegisterConverter]
public sealed class DocxCompareRequestConverter : JsonConverterBase<DocxCompareRequest>;

[RegisterConverter]
public sealed class DocxComparisonSummaryPageRequestConverter : JsonConverterBase<DocxComparisonSummaryPageRequest>;

[RegisterConverter]
public sealed class DocxComparisonSummaryStatsRequestConverter : JsonConverterBase<DocxComparisonSummaryStatsRequest>;

[RegisterConverter]
public sealed class DocxContentCheckRequestConverter : JsonConverterBase<DocxContentCheckRequest>;

[RegisterConverter]
public sealed class DocxRedlineBaseRequestConverter : JsonConverterBase<DocxRedlineBaseRequest>;

[RegisterConverter]
public sealed class DocxRedlineChangeListRequestConverter : JsonConverterBase<DocxRedlineChangeListRequest>;

[RegisterConverter]
public sealed class RedlineSideBySideRequestConverter : JsonConverterBase<RedlineSideBySideRequest>;

[RegisterConverter]
public sealed class DocxRedlineChangedPagesRequestConverter : JsonConverterBase<DocxRedlineChangedPagesRequest>;

[RegisterConverter]
public sealed class DocxRedlineFromBaseRequestConverter : JsonConverterBase<DocxRedlineFromBaseRequest>;

[RegisterConverter]
public sealed class DocxRedlineRequestConverter : JsonConverterBase<DocxRedlineRequest>;

[RegisterConverter]
public sealed class DocxRedlineToPdfRequestConverter : JsonConverterBase<DocxRedlineToPdfRequest>;

[RegisterConverter]
public sealed class DocxTextOnlyCompareRequestConverter : JsonConverterBase<DocxTextOnlyCompareRequest>;

[RegisterConverter]
public sealed class ExcelRedlineRequestConverter : JsonConverterBase<ExcelRedlineRequest>;

[RegisterConverter]
public sealed class ExportComparisonSideBySideRequestConverter : JsonConverterBase<ExportComparisonSideBySideRequest>;

[RegisterConverter]
public sealed class ExportComparisonSingleDocumentRequestConverter : JsonConverterBase<ExportComparisonSingleDocumentRequest>;

[RegisterConverter]
public sealed class FilterPdfPagesRequestConverter : JsonConverterBase<FilterPdfPagesRequest>;

[RegisterConverter]
public sealed class HighlightPdfRequestConverter : JsonConverterBase<HighlightPdfRequest>;

[RegisterConverter]
public sealed class LaunchOfficeCompareRequestConverter : JsonConverterBase<LaunchOfficeCompareRequest>;

/// <summary>
/// MergeDocumentsRequest is sent as JSON through this converter, including its FilePaths list and
/// optional PdfToDocxConversionEngine, which Orleans itself never sees field by field.
/// </summary>
[RegisterConverter]
public sealed class MergeDocumentsRequestConverter : JsonConverterBase<MergeDocumentsRequest>;

[RegisterConverter]
public sealed class ObfuscateDocxRequestConverter : JsonConverterBase<ObfuscateDocxRequest>;

[RegisterConverter]
public sealed class OcrRequestConverter : JsonConverterBase<OcrRequest>;

/// <summary>
/// Adding a message type means adding one more two-line declaration like this one. A type left out
/// of this list gets no surrogate from this file.
/// </summary>
[RegisterConverter]
public sealed class PdfCompareRequestConverter : JsonConverterBase<PdfCompareRequest>;

[RegisterConverter]
public sealed class PdfConversionRequestConverter : JsonConverterBase<PdfConversionRequest>;

[RegisterConverter]
public sealed class PdfStructureCompatibilityRequestConverter : JsonConverterBase<PdfStructureCompatibilityRequest>;

[RegisterConverter]
public sealed class PdfValidationAndMetadataRequestConverter : JsonConverterBase<PdfValidationAndMetadataRequest>;

[RegisterConverter]
public sealed class PowerPointRedlineRequestConverter : JsonConverterBase<PowerPointRedlineRequest>;

[RegisterConverter]
public sealed class PptxViewerPdfRequestConverter : JsonConverterBase<PptxViewerPdfRequest>;

[RegisterConverter]
public sealed class RedlineDeparturesTableRequestConverter : JsonConverterBase<RedlineDeparturesTableRequest>;

[RegisterConverter]
public sealed class StripPdfStructureTagsRequestConverter : JsonConverterBase<StripPdfStructureTagsRequest>;

[RegisterConverter]
public sealed class ValidatedDocumentRequestConverter : JsonConverterBase<ValidatedDocumentRequest>;

[RegisterConverter]
public sealed class WordSettingsOverrideCheckRequestConverter : JsonConverterBase<WordSettingsOverrideCheckRequest>;

/// <summary>
/// Response converters begin here and use the same settings as the requests, so a reply is rebuilt
/// by the same JSON rules as the call that produced it.
/// </summary>
[RegisterConverter]
public sealed class AnnotateMetadataResponseConverter : JsonConverterBase<AnnotateMetadataResponse>;

[RegisterConverter]
public sealed class CombinedDeparturesTableResponseConverter : JsonConverterBase<CombinedDeparturesTableResponse>;

[RegisterConverter]
public sealed class ConversionResponseConverter : JsonConverterBase<ConversionResponse>;

[RegisterConverter]
public sealed class DocumentMetadataResponseConverter : JsonConverterBase<DocumentMetadataResponse>;

[RegisterConverter]
public sealed class DocxCompareResponseConverter : JsonConverterBase<DocxCompareResponse>;

[RegisterConverter]
public sealed class DocxComparisonSummaryPageResponseConverter : JsonConverterBase<DocxComparisonSummaryPageResponse>;

[RegisterConverter]
public sealed class DocxComparisonSummaryStatsResponseConverter : JsonConverterBase<DocxComparisonSummaryStatsResponse>;

[RegisterConverter]
public sealed class DocxContentCheckResponseConverter : JsonConverterBase<DocxContentCheckResponse>;

[RegisterConverter]
public sealed class DocxRedlineBaseResponseConverter : JsonConverterBase<DocxRedlineBaseResponse>;

[RegisterConverter]
public sealed class DocxRedlineChangeListResponseConverter : JsonConverterBase<DocxRedlineChangeListResponse>;

[RegisterConverter]
public sealed class RedlineSideBySideResponseConverter : JsonConverterBase<RedlineSideBySideResponse>;

[RegisterConverter]
public sealed class DocxRedlineChangedPagesResponseConverter : JsonConverterBase<DocxRedlineChangedPagesResponse>;

[RegisterConverter]
public sealed class DocxRedlineResponseConverter : JsonConverterBase<DocxRedlineResponse>;

[RegisterConverter]
public sealed class DocxRedlineToPdfResponseConverter : JsonConverterBase<DocxRedlineToPdfResponse>;

[RegisterConverter]
public sealed class DocxThreePaneViewResponseConverter : JsonConverterBase<DocxThreePaneViewResponse>;

[RegisterConverter]
public sealed class ExcelRedlineResponseConverter : JsonConverterBase<ExcelRedlineResponse>;

/// <summary>
/// ExceptionResponse is converted exactly like the other responses: its members travel only as the
/// JSON text this converter writes.
/// </summary>
[RegisterConverter]
public sealed class ExceptionResponseConverter : JsonConverterBase<ExceptionResponse>;

[RegisterConverter]
public sealed class ExportComparisonSideBySideResponseConverter : JsonConverterBase<ExportComparisonSideBySideResponse>;

[RegisterConverter]
public sealed class ExportComparisonSingleDocumentResponseConverter : JsonConverterBase<ExportComparisonSingleDocumentResponse>;

[RegisterConverter]
public sealed class FilterPdfPagesResponseConverter : JsonConverterBase<FilterPdfPagesResponse>;

[RegisterConverter]
public sealed class HighlightPdfResponseConverter : JsonConverterBase<HighlightPdfResponse>;

[RegisterConverter]
public sealed class LaunchOfficeCompareResponseConverter : JsonConverterBase<LaunchOfficeCompareResponse>;

/// <summary>
/// Pairs with MergeDocumentsRequestConverter. MergeResponse can be built from a
/// MergeDocumentsRequest, and both cross Orleans as JSON strings.
/// </summary>
[RegisterConverter]
public sealed class MergeResponseConverter : JsonConverterBase<MergeResponse>;
