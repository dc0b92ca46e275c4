#pragma warning disable 162, 219, 414, 618, 1591
namespace OrleansCodeGen.LornetecCompareRunner
{
    using global::Lornetec.CompareRunner;
    using global::Lornetec.CompareRunner.Grains;
    using global::Lornetec.CompareRunner.Messages;
    using global::Orleans;
    using global::Orleans.Runtime;
    using global::OrleansCodeGen.Orleans;
    using global::System;
    using global::Lornetec.CompareRunner.Grains.Contracts;
    /// <summary>
    /// Lists this assembly's serializers, copiers, converters and grain classes for Orleans. The
    /// attributes hide it from editor browsing and exclude it from code coverage.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never), global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    internal sealed class Metadata_LornetecCompareRunner : global::Orleans.Serialization.Configuration.TypeManifestProviderBase
    {
        /// <summary>
        /// Fills the manifest options passed in by the base provider. Everything is added by type,
        /// and the serializer creates the instances.
        /// </summary>
        protected override void ConfigureInner(global::Orleans.Serialization.Configuration.TypeManifestOptions config)
        {
            // Both the codec and the copier are registered as open generic types, so one entry
            // covers JsonSurrogate<T> for every T used by the messages.
            config.Serializers.Add(typeof(global::OrleansCodeGen.Lornetec.CompareRunner.Messages.Codec_JsonSurrogate<>));
            config.Copiers.Add(typeof(global::OrleansCodeGen.Lornetec.CompareRunner.Messages.Copier_JsonSurrogate<>));
            // Converter entries start here with ContextIdConverter. Each following request type,
            // then each response type, has its own converter entry, and a message type missing
            // from this list has no converter in the manifest.
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ContextIdConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.AnnotateMetadataRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.CancellationRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.OneToManyCombinedDeparturesTableRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.TimelineCombinedDeparturesTableRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ConversionRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocumentMetadataRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxCompareRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxComparisonSummaryPageRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxComparisonSummaryStatsRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxContentCheckRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineBaseRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineChangeListRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.RedlineSideBySideRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineChangedPagesRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineFromBaseRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineToPdfRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxTextOnlyCompareRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ExcelRedlineRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ExportComparisonSideBySideRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ExportComparisonSingleDocumentRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.FilterPdfPagesRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.HighlightPdfRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.LaunchOfficeCompareRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.MergeDocumentsRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ObfuscateDocxRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.OcrRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PdfCompareRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PdfConversionRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PdfStructureCompatibilityRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PdfValidationAndMetadataRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PowerPointRedlineRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PptxViewerPdfRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.RedlineDeparturesTableRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.StripPdfStructureTagsRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ValidatedDocumentRequestConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.WordSettingsOverrideCheckRequestConverter));
            // Response converters begin here. They include ExceptionResponse and
            // OperationCancelledResponse alongside the normal results, so failures and
            // cancellations can cross the wire as ordinary messages.
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.AnnotateMetadataResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.CombinedDeparturesTableResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ConversionResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocumentMetadataResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxCompareResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxComparisonSummaryPageResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxComparisonSummaryStatsResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxContentCheckResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineBaseResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineChangeListResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.RedlineSideBySideResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineChangedPagesResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxRedlineToPdfResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.DocxThreePaneViewResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ExcelRedlineResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ExceptionResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ExportComparisonSideBySideResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ExportComparisonSingleDocumentResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.FilterPdfPagesResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.HighlightPdfResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.LaunchOfficeCompareResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.MergeResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ObfuscateDocxResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.OcrResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.OperationCancelledResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PdfCompareResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PdfConversionResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PdfStructureCompatibilityResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PdfValidationAndMetadataResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PowerPointRedlineResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.PptxViewerPdfResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.RedlineDeparturesTableResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.StripPdfStructureTagsResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.ValidatedDocumentResponseConverter));
            config.Converters.Add(typeof(global::Lornetec.CompareRunner.Messages.WordSettingsOverrideCheckResponseConverter));
            // The six grain classes are added as interface implementations, which lets the
            // manifest map grain interfaces to these concrete classes.
            config.InterfaceImplementations.Add(typeof(global::Lornetec.CompareRunner.Grains.ClusterAdminGrain));
            config.InterfaceImplementations.Add(typeof(global::Lornetec.CompareRunner.Grains.ComparisonGrain));
            config.InterfaceImplementations.Add(typeof(global::Lornetec.CompareRunner.Grains.GeneralWorkerGrain));
            config.InterfaceImplementations.Add(typeof(global::Lornetec.CompareRunner.Grains.PdfiumWorkerGrain));
            config.InterfaceImplementations.Add(typeof(global::Lornetec.CompareRunner.Grains.PptxWorkerGrain));
            config.InterfaceImplementations.Add(typeof(global::Lornetec.CompareRunner.Grains.XlsxWorkerGrain));
        }
        /// <summary>
        /// Takes no arguments, and all the work happens in ConfigureInner.
        /// </summary>
        public Metadata_LornetecCompareRunner() : base()
        {
        }
    }
}
namespace OrleansCodeGen.Lornetec.CompareRunner.Messages
{
    using global::Lornetec.CompareRunner.Messages;
    using global::Orleans;
    using global::OrleansCodeGen.Orleans;
    using global::System;
    /// <summary>
    /// Serializes JsonSurrogate&lt;T&gt; as a tag-delimited object containing one string field with
    /// id 0, the Json property. The type argument T never appears on the wire, so every closed type
    /// shares the same layout. For a surrogate whose Json is some string, the wire form is:
    /// start-object header, string field with delta 0, end-object marker.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never), global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0")]
    public sealed class Codec_JsonSurrogate<T> : global::Orleans.Serialization.Codecs.IFieldCodec<global::Lornetec.CompareRunner.Messages.JsonSurrogate<T>>, global::Orleans.Serialization.Codecs.IFieldCodec, global::Orleans.Serialization.Serializers.IValueSerializer<global::Lornetec.CompareRunner.Messages.JsonSurrogate<T>>, global::Orleans.Serialization.Serializers.IValueSerializer
    {
        /// <summary>
        /// Holds the closed JsonSurrogate&lt;T&gt; type, passed as the actual type whenever
        /// WriteField starts an object, alongside the caller's expected type.
        /// </summary>
        private readonly global::System.Type _codecFieldType;
        /// <summary>
        /// Writes only the body. Field id delta 0 gives field id 0, because no field precedes it,
        /// and the start and end markers come from WriteField.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, scoped ref global::Lornetec.CompareRunner.Messages.JsonSurrogate<T> instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            global::Orleans.Serialization.Codecs.StringCodec.WriteField<TBufferWriter>(ref writer, 0, instance.Json);
        }

        /// <summary>
        /// Reads at most one known field. A first header with id 0 is read as Json, and anything
        /// else, including any fields after Json, is left for ConsumeEndBaseOrEndObject to consume
        /// up to the end marker. An object with no fields leaves instance unchanged.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, scoped ref global::Lornetec.CompareRunner.Messages.JsonSurrogate<T> instance)
        {
            // Headers carry the difference from the previous field id, not the id itself, so the
            // real id is the running sum of deltas starting from 0.
            uint fieldId = 0;
            global::Orleans.Serialization.WireProtocol.Field header = default;
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // An end marker here means the object is empty, and nothing more is read.
            if (!header.IsEndBaseOrEndObject)
            {
                fieldId += header.FieldIdDelta;
                // Only id 0 is known. A header with any other id falls through with its data still
                // unread, and the consume call below skips it.
                if (fieldId == 0)
                {
                    instance.Json = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
                    // Reads the following header so the consume call below starts from whatever
                    // comes after Json, which is normally the end marker.
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                }

                // Consumes any fields not handled above and then the end marker, leaving the
                // reader just past this object. Without this step the outer reader would resume in
                // the middle of this object.
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
            }
        }

        /// <summary>
        /// Writes the surrogate as a complete field inside an enclosing object. It marks a value
        /// field, writes the start header with the expected and actual type, writes the body
        /// through Serialize, then closes the object.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::Lornetec.CompareRunner.Messages.JsonSurrogate<T> value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // The surrogate takes no reference id because it is copied by value. The session is
            // still told a value field was written, and ReadValue does the same, so reference
            // numbering stays in step between writer and reader.
            global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(writer.Session);
            writer.WriteStartObject(fieldIdDelta, expectedType, _codecFieldType);
            this.Serialize(ref writer, ref value);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Mirror of WriteField for reading. It checks the wire type, marks the value field in the
        /// session, and fills a default surrogate from the object body.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::Lornetec.CompareRunner.Messages.JsonSurrogate<T> ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // The field must be tag-delimited, the form WriteStartObject produces, and any other
            // wire type fails here before anything is read.
            field.EnsureWireTypeTagDelimited();
            // Starting from default means that when field 0 is absent, Json keeps the default
            // value of its type.
            var result = default(global::Lornetec.CompareRunner.Messages.JsonSurrogate<T>);
            global::Orleans.Serialization.Codecs.ReferenceCodec.MarkValueField(reader.Session);
            this.Deserialize(ref reader, ref result);
            return result;
        }

        public Codec_JsonSurrogate() : base()
        {
            // Stored once at construction and reused by every WriteField call, so the type lookup
            // is not repeated for each field written.
            _codecFieldType = typeof(global::Lornetec.CompareRunner.Messages.JsonSurrogate<T>);
        }
    }
    /// <summary>
    /// Deep copies JsonSurrogate&lt;T&gt; by returning it. Being a value type, it is copied on
    /// return, and its serialized Json field is a string, which cannot be changed in place, so
    /// nothing needs cloning.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute, global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class Copier_JsonSurrogate<T> : global::Orleans.Serialization.Cloning.IDeepCopier<global::Lornetec.CompareRunner.Messages.JsonSurrogate<T>>, global::Orleans.Serialization.Cloning.IDeepCopier
    {
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::Lornetec.CompareRunner.Messages.JsonSurrogate<T> DeepCopy(global::Lornetec.CompareRunner.Messages.JsonSurrogate<T> result, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Returning the parameter hands back a separate copy, since the surrogate is passed
            // and returned by value, and no entry is made in the copy context.
            return result;
        }

        /// <summary>
        /// The copier has no fields, so its one instance holds no state between copies.
        /// </summary>
        public Copier_JsonSurrogate() : base()
        {
        }
    }
}
#pragma warning restore 162, 219, 414, 618, 1591
