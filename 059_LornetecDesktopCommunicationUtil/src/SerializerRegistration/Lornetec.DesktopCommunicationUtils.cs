/*
 * Orleans serialization support for the RequestBase and ResponseBase message types: a manifest
 * provider registers two codecs and two copiers, and each of them resolves the ContextId codec or
 * copier from the codec provider. The codecs write an end-of-base marker, then fields 0 and 1 as
 * id deltas, and read them back in the same order, skipping trailing fields they do not know. The
 * copiers reuse copies already recorded in the copy context. Values whose runtime type is a
 * subtype are handed back to Orleans, which picks the codec or copier for that type.
 */
using System;
using System.Buffers;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Newtonsoft.Json;
using Orleans.Serialization;
using Orleans.Serialization.Activators;
using Orleans.Serialization.Buffers;
using Orleans.Serialization.Cloning;
using Orleans.Serialization.Codecs;
using Orleans.Serialization.GeneratedCodeHelpers;
using Orleans.Serialization.Serializers;
using Orleans.Serialization.WireProtocol;
using Lornetec.DesktopCommunicationUtils;
namespace SerializerRegistration
{
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0")]
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class SerializerManifestProvider : global::Orleans.Serialization.Configuration.TypeManifestProviderBase
	{
		/// <summary>
		/// These four entries are the only codecs and copiers this provider adds to the options
		/// Orleans scans.
		/// </summary>
		protected override void ConfigureInner(global::Orleans.Serialization.Configuration.TypeManifestOptions config)
		{
			config.Serializers.Add(typeof(global::OrleansCodeGen.Lornetec.DesktopCommunicationUtils.Messages.Codec_RequestBase));
			config.Serializers.Add(typeof(global::OrleansCodeGen.Lornetec.DesktopCommunicationUtils.Messages.Codec_ResponseBase));
			config.Copiers.Add(typeof(global::OrleansCodeGen.Lornetec.DesktopCommunicationUtils.Messages.Copier_RequestBase));
			config.Copiers.Add(typeof(global::OrleansCodeGen.Lornetec.DesktopCommunicationUtils.Messages.Copier_ResponseBase));
		}
	}
}
namespace OrleansCodeGen.Lornetec.DesktopCommunicationUtils.Messages
{
	/// <summary>
	/// Full codec for values whose runtime type is exactly RequestBase. It creates instances
	/// through the activator, so it handles whole values in WriteField and ReadValue. Through
	/// IBaseCodec it also offers Serialize and Deserialize for the RequestBase part of a derived
	/// value.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0")]
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
	public sealed class Codec_RequestBase : global::Orleans.Serialization.Codecs.IFieldCodec<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>, global::Orleans.Serialization.Serializers.IBaseCodec<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>
	{
		/// <summary>
		/// Compared with a value's runtime type and with the type read from the wire, to decide
		/// whether this codec handles the value itself.
		/// </summary>
		private readonly global::System.Type _fieldType = typeof(global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase);
		private readonly global::Orleans.Serialization.Activators.IActivator<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase> _activator;
		private readonly global::System.Type _contextIdType = typeof(global::Lornetec.DesktopCommunicationUtils.ContextId);
		private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::Lornetec.DesktopCommunicationUtils.ContextId> _contextIdCodec;
		/// <summary>
		/// The activator and the ContextId codec are resolved once here, and every later call
		/// reuses them.
		/// </summary>
		public Codec_RequestBase(global::Orleans.Serialization.Activators.IActivator<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase> _activator, global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
		{
			this._activator = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.UnwrapService<global::Orleans.Serialization.Activators.IActivator<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>>(this, _activator);
			this._contextIdCodec = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::Lornetec.DesktopCommunicationUtils.ContextId>>(this, codecProvider);
		}
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
		{
			// The end-of-base marker comes first because RequestBase has no base-class fields to
			// write. Deserialize looks for this marker before it reads field 0.
			writer.WriteEndBase();
			// Ids are written as deltas from the previous field: ContextId uses delta 0, giving id
			// 0, and Id uses delta 1, giving id 0 + 1 = 1.
			this._contextIdCodec.WriteField(ref writer, 0, _contextIdType, instance.ContextId);
			global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 1, instance.Id);
		}

		/// <summary>
		/// Sets the ContextId auto-property's backing field directly, not through the property. The
		/// field name follows the property name, so renaming ContextId or giving it a hand-written
		/// body stops this lookup from matching.
		/// </summary>
		private static readonly global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase, global::Lornetec.DesktopCommunicationUtils.ContextId> AccessorFn0 = (global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase, global::Lornetec.DesktopCommunicationUtils.ContextId>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase), "<ContextId>k__BackingField");
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase instance)
		{
			uint fieldId = 0;
			global::Orleans.Serialization.WireProtocol.Field header = default;
			// Reads the first header and skips anything before the end-of-base marker. If the
			// object ends there instead, IsEndBaseFields is false and no field is read.
			global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
			global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
			fieldId = 0;
			if (header.IsEndBaseFields)
			{
				global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
				if (!header.IsEndBaseOrEndObject)
				{
					// fieldId adds up the deltas. ContextId at delta 0 then Id at delta 1 gives 0,
					// then 1. A stream holding only Id starts at delta 1 and goes straight to the
					// Id branch.
					fieldId += header.FieldIdDelta;
					if (fieldId == 0)
					{
						// If the header after ContextId ends the object, the method returns here
						// and leaves Id untouched.
						AccessorFn0(instance, this._contextIdCodec.ReadValue(ref reader, header));
						global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
						if (header.IsEndBaseOrEndObject)
						{
							return;
						}
						fieldId += header.FieldIdDelta;
					}

					if (fieldId == 1)
					{
						// Id has a setter that can be called here, so it is assigned through the
						// property rather than a backing-field accessor.
						instance.Id = global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header);
						global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
					}

					// Skips any further fields up to the end marker, so data carrying extra fields
					// still reads.
					global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
				}
			}
		}

		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
		{
			// Null and values of exactly RequestBase are written here. A derived instance goes to
			// the codec for its runtime type.
			if (value is null || value.GetType() == typeof(global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase))
			{
				// A null, or an object already written in this session, is written as a reference
				// and the method stops, so a shared instance is serialized only once.
				if (global::Orleans.Serialization.Codecs.ReferenceCodec.TryWriteReferenceField(ref writer, fieldIdDelta, expectedType, value))
				{
					return;
				}

				// The start header carries the expected type and the actual type, so ReadValue can
				// tell whether a subtype was written.
				writer.WriteStartObject(fieldIdDelta, expectedType, this._fieldType);
				this.Serialize(ref writer, value);
				writer.WriteEndObject();
			}
			else
			{
                global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.SerializeUnexpectedType(ref writer, fieldIdDelta, expectedType, value);
			}
		}

		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
		{
			// A reference field resolves to null or to an object already read in this session.
			if (field.IsReference)
			{
				return global::Orleans.Serialization.Codecs.ReferenceCodec.ReadReference<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase, TReaderInput>(ref reader, field);
			}

			field.EnsureWireTypeTagDelimited();
			// A null FieldType means the written type matched the expected one.
			global::System.Type valueType = field.FieldType;
			if (valueType is null || valueType == this._fieldType)
			{
				global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase result = this._activator.Create();
				// The new instance is registered before its fields are read, so references back to
				// it inside its own fields resolve to this same object.
				global::Orleans.Serialization.Codecs.ReferenceCodec.RecordObject(reader.Session, result);
				this.Deserialize(ref reader, result);
				return result;
			}

			// Any other type is read by the codec for the type named in the header.
			return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.DeserializeUnexpectedType<TReaderInput, global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>(ref reader, ref field);
		}
	}

	/// <summary>
	/// Deep copier for RequestBase. It creates copies of the exact type itself and, through
	/// IBaseCopier, copies the RequestBase fields into an output made elsewhere.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0")]
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
	public sealed class Copier_RequestBase : global::Orleans.Serialization.Cloning.IDeepCopier<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>, global::Orleans.Serialization.Cloning.IBaseCopier<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>
	{
		private readonly global::Orleans.Serialization.Activators.IActivator<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase> _activator;
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase DeepCopy(global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase original, global::Orleans.Serialization.Cloning.CopyContext context)
		{
			// If this original was already copied in this context, that copy is returned, so
			// references shared in the input stay shared in the copy.
			if (context.TryGetCopy<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>(original, out var result))
			{
				return result;
			}

            // A derived instance is handed to the context, which copies it by its runtime type.
            if (original.GetType() != typeof(global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase))
            {
                return context.DeepCopy<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>(original);
            }
 
			result = this._activator.Create();
			// The copy is recorded before any field is copied, so a cycle that leads back to
			// original maps to result instead of recursing.
			context.RecordCopy(original, result);
			this.DeepCopy(original, result, context);
			return result;
		}

		private readonly global::Orleans.Serialization.Cloning.IDeepCopier<global::Lornetec.DesktopCommunicationUtils.ContextId> _contextIdCopier;
		public Copier_RequestBase(global::Orleans.Serialization.Activators.IActivator<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase> _activator, global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
		{
			this._activator = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.UnwrapService<global::Orleans.Serialization.Activators.IActivator<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase>>(this, _activator);
			this._contextIdCopier = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Cloning.IDeepCopier<global::Lornetec.DesktopCommunicationUtils.ContextId>>(this, codecProvider);
		}

		private static readonly global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase, global::Lornetec.DesktopCommunicationUtils.ContextId> AccessorFn0 = (global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase, global::Lornetec.DesktopCommunicationUtils.ContextId>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase), "<ContextId>k__BackingField");
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void DeepCopy(global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase input, global::Lornetec.DesktopCommunicationUtils.Messages.RequestBase output, global::Orleans.Serialization.Cloning.CopyContext context)
		{
			// ContextId is deep-copied and set through its backing field. The Id string reference
			// is assigned as is, since strings are immutable.
			AccessorFn0(output, this._contextIdCopier.DeepCopy(input.ContextId, context));
			output.Id = input.Id;
		}
	}
	/// <summary>
	/// Covers only the ResponseBase part of a value. As an abstract-type serializer it holds no
	/// activator, and its Serialize and Deserialize read and write the ResponseBase fields of an
	/// object created elsewhere.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0")]
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
	public sealed class Codec_ResponseBase : global::Orleans.Serialization.Serializers.AbstractTypeSerializer<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase>
	{
		private readonly global::System.Type _contextIdType = typeof(global::Lornetec.DesktopCommunicationUtils.ContextId);
		private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::Lornetec.DesktopCommunicationUtils.ContextId> _contextIdCodec;
		public Codec_ResponseBase(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider) : base()
		{
			this._contextIdCodec = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::Lornetec.DesktopCommunicationUtils.ContextId>>(this, codecProvider);
		}
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public override void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase instance)
		{
			// The layout matches RequestBase, but the string comes first here: RequestId is field
			// 0 and RequestContextId is field 1. Deserialize relies on these same ids.
			writer.WriteEndBase();
			global::Orleans.Serialization.Codecs.StringCodec.WriteField(ref writer, 0, instance.RequestId);
			this._contextIdCodec.WriteField(ref writer, 1, _contextIdType, instance.RequestContextId);
		}

		/// <summary>
		/// Both properties are set through their backing fields, so renaming either property breaks
		/// the matching string here.
		/// </summary>
		private static readonly global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase, global::Lornetec.DesktopCommunicationUtils.ContextId> AccessorFn0 = (global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase, global::Lornetec.DesktopCommunicationUtils.ContextId>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase), "<RequestContextId>k__BackingField");
		private static readonly global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase, string> AccessorFn1 = (global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase, string>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase), "<RequestId>k__BackingField");
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public override void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase instance)
		{
			uint fieldId = 0;
			global::Orleans.Serialization.WireProtocol.Field header = default;
			global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
			global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
			fieldId = 0;
			if (header.IsEndBaseFields)
			{
				global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
				if (!header.IsEndBaseOrEndObject)
				{
					fieldId += header.FieldIdDelta;
					if (fieldId == 0)
					{
						// The accessor numbers run opposite to the field ids: AccessorFn1 sets
						// RequestId for field 0, and AccessorFn0 sets RequestContextId for field
						// 1.
						AccessorFn1(instance, global::Orleans.Serialization.Codecs.StringCodec.ReadValue(ref reader, header));
						global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
						if (header.IsEndBaseOrEndObject)
						{
							return;
						}
						fieldId += header.FieldIdDelta;
					}

					if (fieldId == 1)
					{
						// Like RequestBase, a stream whose first delta is 1 skips RequestId and
						// lands here directly.
						AccessorFn0(instance, this._contextIdCodec.ReadValue(ref reader, header));
						global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
					}

					global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
				}
			}
		}
	}
	/// <summary>
	/// Copier for ResponseBase, which has no activator here. Whole copies go through the context,
	/// and the base-copier method fills in the ResponseBase fields.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "9.0.0.0")]
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
	public sealed class Copier_ResponseBase : global::Orleans.Serialization.Cloning.IDeepCopier<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase>, global::Orleans.Serialization.Cloning.IBaseCopier<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase>
	{
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase DeepCopy(global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase original, global::Orleans.Serialization.Cloning.CopyContext context)
		{
            // The context copies the whole object with the copier for its runtime type, since this
            // copier cannot create a ResponseBase itself.
            return context.DeepCopy<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase>(original);
		}

		private readonly global::Orleans.Serialization.Cloning.IDeepCopier<global::Lornetec.DesktopCommunicationUtils.ContextId> _contextIdCopier;
		public Copier_ResponseBase(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
		{
			this._contextIdCopier = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Cloning.IDeepCopier<global::Lornetec.DesktopCommunicationUtils.ContextId>>(this, codecProvider);
		}

		private static readonly global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase, global::Lornetec.DesktopCommunicationUtils.ContextId> AccessorFn0 = (global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase, global::Lornetec.DesktopCommunicationUtils.ContextId>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase), "<RequestContextId>k__BackingField");
		private static readonly global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase, string> AccessorFn1 = (global::System.Action<global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase, string>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase), "<RequestId>k__BackingField");
		[global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public void DeepCopy(global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase input, global::Lornetec.DesktopCommunicationUtils.Messages.ResponseBase output, global::Orleans.Serialization.Cloning.CopyContext context)
		{
			// Fills the ResponseBase fields of output: the RequestId reference is assigned as is,
			// and RequestContextId is deep-copied with the resolved ContextId copier.
			AccessorFn1(output, input.RequestId);
			AccessorFn0(output, this._contextIdCopier.DeepCopy(input.RequestContextId, context));
		}
	}
}
